/*
 * Exposes a static Write method that callers hand log text to.
 */
using System.Windows.Forms;

namespace BrareVia
{
	class Log
	{
		public static void Write(string text)
		{
		}
	}
}
