/*
 * Base class for serial-port wrappers. Derived classes supply Open, Close and _Write, and feed
 * incoming bytes into rxBuf by advancing rxLen, then call LogDataReceived and NotifyDataReceived.
 * ReadByte, Read and ReadLine wait on rxWaitObj until enough bytes are buffered or ReadTimeout
 * runs out. They copy from the front of rxBuf and shift the rest down under a lock on rxBuf.
 * Static helpers list COM ports from the system and from SetupDI device data, sort them, refill
 * ComboBox drop-downs while keeping the choice, and wait for a port to appear and open. When
 * DebugEnabled is set, each write and receive is logged with the time since the previous entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

namespace Shared
{
  public abstract class SafeSerialPort : IDisposable
  {
    public abstract void Close();
    public abstract void Open();

    /// <summary>
    /// Device-specific send. Public Write logs the data first and then calls this.
    /// </summary>
    protected abstract void _Write(byte[] buffer, int offset, int count);

    private bool _IsOpen = false;
    /// <summary>
    /// Setting true resets tickCount, so the first log entry after opening shows the milliseconds
    /// since the port opened.
    /// </summary>
    public bool IsOpen
    {
      get { return _IsOpen; }

      set
      {
        if (value)
          tickCount = Environment.TickCount;
        
        _IsOpen = value;
      }
    }

    public bool DebugEnabled = false;
   
    /// <summary>
    /// Unread bytes always start at index 0, because ConsumeBytes shifts the remainder down. The
    /// array also serves as the lock for rxLen changes.
    /// </summary>
    protected byte[] rxBuf = new byte[16384];
    protected int rxLen = 0;
    /// <summary>
    /// Kept apart from the rxBuf lock, so a reader can sleep in Monitor.Wait without holding the
    /// buffer lock.
    /// </summary>
    private object rxWaitObj = new object();
    /// <summary>
    /// Tick count of the last log entry or of the last open; Log prints the gap since then.
    /// </summary>
    private int tickCount = 0;
    protected Thread rxThread = null;
    /// <summary>
    /// The thread body is expected to set this; StartRXThread polls it, and StopRXThread checks it
    /// after Join.
    /// </summary>
    protected bool rxThreadRunning = false;
    protected bool rxThreadShouldStop = false;

    protected bool _RtsEnable = false;
    protected bool _DtrEnable = false;
    protected bool _Break = false;
    protected int _BaudRate = 115200;
    protected Shared.Parity _Parity = Shared.Parity.None;
    protected Shared.StopBits _StopBits = Shared.StopBits.One;
    protected Shared.Handshake _Handshake = Shared.Handshake.None;
    /// <summary>
    /// Terminator used by WriteLine and searched for by ReadLine. Its chars are compared one by one
    /// against the raw received bytes.
    /// </summary>
    public String NewLine = "\r\n";
    public int ReadTimeout = 1000;
    public int WriteTimeout = 1000;

    /// <param name="port">string which can recognized by SerialPort.Open() function.
    /// e.g. COM1 </param>
    /// <remarks>Most of function need overridden in derived classes</remarks>
    public SafeSerialPort(string port)
    {
      PortName = port;
    }

    protected static string decodeHexString(byte[] value)
    {
      return decodeHexString(value, 0, value.Length);
    }

    /// <summary>
    /// Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF ". A
    /// null array gives "".
    /// </summary>
    protected static string decodeHexString(byte[] value, int offset, int length)
    {
      if (value == null)
        return "";

      const string hexCharacters = "0123456789ABCDEF";
      StringBuilder hexString = new StringBuilder();

      for (int i = 0; i < length; i++)
      {
        // convert first four bits to hex character, and add to string
        hexString.Append(hexCharacters[(value[i + offset] & 0xf0) >> 4]);
        // convert last four bits to hex character, and add to string
        hexString.Append(hexCharacters[value[i + offset] & 0x0f]);
        // add a space between all bytes
        hexString.Append(' ');
      }

      // return hex string
      return hexString.ToString();
    }

    /// <summary>
    /// Builds a hex dump of 16 bytes per line: the hex column, then the printable ASCII. Every line
    /// after the first is indented by space characters, so it lines up under a prefix printed
    /// before the first line.
    /// </summary>
    protected static string decodeBlock(int space, byte[] value, int offset, int length)
    {
      if (value == null)
        return "";

      const string hexCharacters = "0123456789ABCDEF";
      string pointSpace = "";

      for (int i = 0; i < space; i++ )
        pointSpace += ' ';

      int LINE_LENGTH = 16;
      StringBuilder block = new StringBuilder();

      for (int Index = 0; Index < length; )
      {
        StringBuilder hex = new StringBuilder();
        StringBuilder ascii = new StringBuilder();

        for (int j = 0; j < LINE_LENGTH && Index < length ; j++, Index++)
        {
          byte c = value[Index + offset];
          hex.Append(hexCharacters[(c & 0xF0) >> 4]);
          hex.Append(hexCharacters[c & 0x0F]);
          hex.Append(' ');
          // Control bytes below 32, and bytes of 127 and above, show as '.'.
          if (c < 32 || c >= 127)
            ascii.Append('.');
          else
            ascii.Append((Char)c);
        }

        // Pads the hex column to 49 chars (16 × 3 + 1), so the ASCII column starts at the same
        // place on a short last line. For example, 3 bytes give 9 chars plus 40 spaces.
        for (int j = hex.Length; j <= LINE_LENGTH * 3; j++)
        {
          hex.Append(' ');
        }

        if(block.Length != 0)
          hex.Insert(0, pointSpace);

        block.AppendLine(hex.ToString() + ascii.ToString());
      }
      return block.ToString();
    }

    protected static List<string> SortPortNames(List<string> ports)
    {
      // Entries look like "COM12" or "+COM3 (loc)". The number starts after "COM" and ends at the
      // first space. Marked entries, starting with '+' or ' ', sort before unmarked ones, then by
      // number, so COM2 comes before COM10. If any entry fails to parse, the pair falls back to
      // string order.
      ports.Sort(delegate(string itemA, string itemB)
      {
        try
        {
          int pa = itemA[0] == '+' || itemA[0] == ' ' ? 4 : 3;
          int a = itemA.IndexOf(' ', pa);
          if (a == -1)
            a = itemA.Length; 
          string Anum = itemA.Substring(pa, a - pa);
          int a1 = int.Parse(Anum);

          int pb = itemB[0] == '+' || itemB[0] == ' ' ? 4 : 3;
          int b = itemB.IndexOf(' ', pb);
          if (b == -1)
            b = itemB.Length;
          string Bnum = itemB.Substring(pb, b - pb);
          int b1 = int.Parse(Bnum);

          // pa is 4 for a marked entry and 3 otherwise. Negating the comparison makes 4 sort
          // first.
          if (pa != pb)
            return pa.CompareTo(pb) * -1;

          return a1.CompareTo(b1);
        }
        catch
        {
          return itemA.CompareTo(itemB);
        }
      }); 
      return ports;
    }

    public static string GetPortName(String portName)
    {
      return SetupDI.FindSerialPortByLocation(portName);
    }

    public static string[] GetPortNames()
    {
      return GetPortNames(null);
    }

    public static string[] GetPortNames(string[] exception)
    {
      List<string> ports = new List<string>();

      foreach (String port in System.IO.Ports.SerialPort.GetPortNames())
      {
        string p = port;
        // Keeps each name up to its last digit and cuts trailing non-digits, so "COM3x" becomes
        // "COM3". A name with no digit after index 0 stays unchanged.
        for (int i = p.Length - 1; i > 0; i-- )
        {
          if (Char.IsDigit(p[i]))
          {
            p = p.Substring(0, i + 1);
            break;
          }
        }
        ports.Add(p);
      }

      if(exception != null)
      {
        // List.Remove drops only the first entry equal to each excluded name.
        foreach (string s in exception)
          ports.Remove(s);
      }    

      return SortPortNames(ports).ToArray();
    }

    public static string[] GetPortLocations()
    {
      return GetPortLocations(false, false, null);
    }
    
    public static String[] GetPortLocations(bool activeOnly, bool hasLocation, string[] exclude)
    {
      return GetPortLocations(activeOnly, hasLocation, exclude, null);
    }

    /// <summary>
    /// Builds one entry per SetupDI port device whose name holds "(COMn)". The entry gets '+' when
    /// the system also lists that COM name, and " (location)" when a location is known. For
    /// example, device "Serial Port (COM5)" at location "L1", when present, gives "+COM5 (L1)".
    /// </summary>
    public static String[] GetPortLocations(bool activeOnly, bool hasLocation, string[] exclude, string containsText)
    {
      List<string> ports = new List<string>();

      List<SetupDIDevice> devs = SetupDI.GetDevicesList(SetupDI.GUID_DEVINTERFACE_PORTS, false);
      string[] sysPorts = GetPortNames();

      List<String> existingPorts = new List<string>();

      foreach (SetupDIDevice port in devs)
      {
        // With hasLocation set, devices without a location are skipped before any name check.
        if (hasLocation && String.IsNullOrEmpty(port.Location))
        {
          continue;
        }

        if (port.Name.Contains("(COM"))
        {
          if (!String.IsNullOrEmpty(containsText) && !port.Name.Contains(containsText))
          {
            continue;
          }

          // The +1 skips the '(' so the name taken is "COM5", not "(COM5".
          int start = port.Name.IndexOf("(COM") + 1;
          int stop = port.Name.IndexOf(')', start);
          string name = port.Name.Substring(start, stop - start);

          if (exclude != null && exclude.Contains(name))
            continue;

          // Absent ports are kept unmarked unless activeOnly asks for present ports only.
          if (sysPorts.Contains(name))
             name = "+" + name;
          else if (activeOnly)
            continue;

          if (!String.IsNullOrEmpty(port.Location))
            name += " (" + port.Location + ")";

          ports.Add(name);
        }
      }

      return SortPortNames(ports).ToArray();
    }

    public static Boolean DoesPortExist(String portName)
    {
      return DoesPortExist(portName, null);
    }

    public static string GetPortIfExist(String portName, string containsText)
    {
      return SetupDI.FindSerialPortByLocation(portName, containsText);
    }

    public static Boolean DoesPortExist(String portName, string containsText)
    {
      string result = SetupDI.FindSerialPortByLocation(portName, containsText);
      return !String.IsNullOrEmpty(result);
    }

    public static Boolean WaitPortExist(String portName, int timeout)
    {
      Boolean exist = false;
      int end = Environment.TickCount + timeout;
      // Polls every 100 ms. A timeout of 0 means wait without limit.
      while (!(exist = DoesPortExist(portName)) && (timeout == 0 || Environment.TickCount < end))
        Thread.Sleep(100);

      if(!exist)
        return false;

      // Waits 500 ms more after the port is found, before returning true.
      Thread.Sleep(500);

      return true;
    }

    public static void Port_DropDown(object sender)
    {
      Port_DropDown(sender, false, false, null);
    }

    public static void Port_DropDown(object sender, Boolean none)
    {
      Port_DropDown(sender, none, false, null);
    }
     
    /// <summary>
    /// The sender must be a ComboBox. The list is rebuilt from GetPortLocations while the current
    /// choice is kept. If nothing is selected, item 0 is chosen first, so it becomes the choice
    /// that is kept.
    /// </summary>
    public static void Port_DropDown(object sender, Boolean none, Boolean hasLocation, string[] exception)
    {
      ComboBox cb = sender as ComboBox;
      if (cb.SelectedIndex == -1)
        cb.SelectedIndex = 0;
      string select = (string)cb.SelectedItem;

      cb.Items.Clear();
      
      if (none)
        cb.Items.Add("None");

      cb.Items.AddRange(SafeSerialPort.GetPortLocations(false, hasLocation, exception));
      // IndexOf gives -1 when the old text is gone, which leaves no selection for the fallbacks
      // below.
      cb.SelectedIndex = cb.Items.IndexOf(select);

      // The '+' marker comes and goes as the port appears or disappears, so the same port is also
      // tried without and with it.
      if (cb.SelectedIndex == -1 && select.StartsWith("+COM"))
        cb.SelectedIndex = cb.Items.IndexOf(select.Substring(1));

      if (cb.SelectedIndex == -1 && select.StartsWith("COM"))
        cb.SelectedIndex = cb.Items.IndexOf("+" + select);
    }

    public static void Port_DropDownSimple(object sender)
    {
      Port_DropDownSimple(sender, false, null);
    }

    public static void Port_DropDownSimple(object sender, Boolean none)
    {
      Port_DropDownSimple(sender, none, null);
    }

    /// <summary>
    /// Same as Port_DropDown, but the list comes from GetPortNames, with no locations or markers.
    /// </summary>
    public static void Port_DropDownSimple(object sender, Boolean none, string[] exception)
    {
      ComboBox cb = sender as ComboBox;
      if (cb.SelectedIndex == -1)
        cb.SelectedIndex = 0;
      string select = (string)cb.SelectedItem;

      cb.Items.Clear();

      if (none)
        cb.Items.Add("None");

      cb.Items.AddRange(SafeSerialPort.GetPortNames(exception));
      cb.SelectedIndex = cb.Items.IndexOf(select);

      if (cb.SelectedIndex == -1 && select.StartsWith("+COM"))
        cb.SelectedIndex = cb.Items.IndexOf(select.Substring(1));

      if (cb.SelectedIndex == -1 && select.StartsWith("COM"))
        cb.SelectedIndex = cb.Items.IndexOf("+" + select);
    }

    /// <summary>
    /// Any running receive thread is stopped first. The new one is then started, and the flag is
    /// polled every 1 ms for up to 1 s until its body sets rxThreadRunning. It returns after that
    /// second even if the flag never turns on.
    /// </summary>
    protected void StartRXThread(ThreadStart start)
    {
      StopRXThread();

      rxThread = new Thread(start);
      // Flags are reset before Start, so the new thread does not see a stop request left from the
      // previous one.
      rxThreadShouldStop = false;
      rxThreadRunning = false;
      rxThread.Start();

      int stop = Environment.TickCount + 1000;
      while (Environment.TickCount < stop)
      {
        if (rxThreadRunning)
          return;
        Thread.Sleep(1);
      }
    }

    /// <summary>
    /// Sets the stop flag and joins for up to 1 s. A thread still marked running after that is
    /// aborted. All exceptions are swallowed, and rxThread ends null.
    /// </summary>
    protected void StopRXThread()
    {
      try
      {
        if (rxThread != null)
        {
          rxThreadShouldStop = true;
          rxThread.Join(1000);
          if (!rxThreadRunning)
            rxThread = null;
          else
            rxThread.Abort();
          rxThread = null;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The open com is returned unchanged when portName resolves to the same device as
    /// com.PortName. Otherwise com is closed, and the loop resolves the name every 50 ms and tries
    /// to open a new NativeSerialPortNoOverlap. A timeout of 0 means no deadline. When shouldStop
    /// returns true, the method throws OperationCanceledException.
    /// </summary>
    public static SafeSerialPort WaitPort(SafeSerialPort com, String portName, string containsText, Func<bool> shouldStop, int timeout)
    {
      if (com != null && com.IsOpen != false && DoesPortExist(portName, containsText) && GetPortName(portName).Equals(GetPortName(com.PortName)))
        return com;
      if (com != null && com.IsOpen != false)
      {
        com.Close();
      }

      int deadline = Environment.TickCount + timeout; 
      while (shouldStop == null || !shouldStop())
      {
        if (timeout != 0 && Environment.TickCount > deadline)
          throw new TimeoutException("Timeout waiting for port");

        String realName = GetPortIfExist(portName, containsText);
        // GetPortIfExist gives null while no matching device is found.
        if (realName == null)
        {
          Thread.Sleep(50);
          continue;
        }

        com = new NativeSerialPortNoOverlap(realName);
        try
        {
          Thread.Sleep(50);
          com.Open();
          return com;
        }
        catch (System.Exception)
        {
          try
          {
            com.Close();
          }
          catch
          {
          }
          // Past the deadline, the open failure itself is rethrown rather than a TimeoutException.
          if ( (timeout != 0 && Environment.TickCount > deadline))
            throw;
          Thread.Sleep(50);
        }
      }
      throw new System.OperationCanceledException("bye");
    }
   
#region Port functions

    public void Dispose()
    {
      Close();
    }

    ~SafeSerialPort()
    {
      Close();
    }

    public virtual void Clear()
    {
      // Discards all buffered bytes under the buffer lock.
      lock (rxBuf)
      {
        rxLen = 0;
      }
    }

    /// <summary>
    /// Logs the last nRcv bytes in the buffer, taken to be the ones just appended. With rxLen 10
    /// and nRcv 4, it logs bytes 6 to 9.
    /// </summary>
    protected void LogDataReceived(int nRcv)
    {
      if (DebugEnabled && rxLen > 0)
      {
        Log("R", rxBuf, rxLen - nRcv, nRcv);
      }
    }

    public delegate void DataReceivedEvent(int length);
    public event DataReceivedEvent OnDataReceived;

    /// <summary>
    /// Monitor.Pulse wakes one waiting reader. The event then gets the total count of buffered
    /// bytes, not the count just received.
    /// </summary>
    protected void NotifyDataReceived()
    {
      if (rxLen > 0)
      {
        lock (rxWaitObj)
        {
          Monitor.Pulse(rxWaitObj);
        }

        if (OnDataReceived != null)
          OnDataReceived(rxLen);
      }
    }

    /// <summary>
    /// The overall deadline is ReadTimeout from entry. Each wait ends early when NotifyDataReceived
    /// pulses. The check after the loop catches data that arrived during the last wait. It throws
    /// TimeoutException when fewer than nBytes are buffered.
    /// </summary>
    protected void WaitBytes(int nBytes)
    {
      // wait for data to arrive
      int end = Environment.TickCount + ReadTimeout;

      while (Environment.TickCount < end)
      {
        lock (rxBuf)
        {
          if (rxLen >= nBytes)
            return;
        }

        lock (rxWaitObj)
        {
          Monitor.Wait(rxWaitObj, ReadTimeout);
        }
      }

      lock (rxBuf)
      {
        if (rxLen >= nBytes)
          return;
      }

      throw new TimeoutException("Timeout waiting for data");
    }

    /// <summary>
    /// The caller must hold the rxBuf lock and pass nBytes no greater than rxLen. With rxLen 10 and
    /// nBytes 4, bytes 4 to 9 move to 0 to 5 and rxLen becomes 6.
    /// </summary>
    protected void ConsumeBytes(int nBytes)
    {
      Array.Copy(rxBuf, nBytes, rxBuf, 0, rxLen - nBytes);
      rxLen -= nBytes;
    }

    /// <summary>
    /// Read a byte from incoming data
    /// </summary>
    /// <returns>a byte; a TimeoutException is thrown if no data arrives in time</returns>
    public int ReadByte()
    {
      WaitBytes(1);

      lock (rxBuf)
      {
        int ret = rxBuf[0];
        ConsumeBytes(1);
        return ret;
      }
    }

    /// <summary>
    /// Read data from incoming buffer
    /// </summary>
    /// <param name="buffer">The byte array that is the destination of the data</param>
    /// <param name="offset">The index in buffer at which to begin writing</param>
    /// <param name="length">The maximum number of bytes to read</param>
    /// <remarks>
    /// If no data is available at the time this method is called, 
    /// it blocks until some data is available or until a read timeout occurs.
    /// </remarks>

    public int Read(byte[] buffer, int offset, int length)
    {
      // Waits for one byte only, then returns whatever is buffered up to length. The result can be
      // shorter than asked for.
      WaitBytes(1);

      lock (rxBuf)
      {
        length = Math.Min(length, rxLen);
        Array.Copy(rxBuf, 0, buffer, offset, length);
        ConsumeBytes(length);
        return length;
      }
    }

    public String ReadLine()
    {
      return ReadLine(0);
    }

    /// <summary>
    /// Searches the buffered bytes from start for str, comparing each byte with a char. It returns
    /// the index where the match begins, or -1. For "\r\n" in "ab\r\nX", it returns 2.
    /// </summary>
    private int IndexOf(String str, int start)
    {
      int pos = 0;
      for(int i = start; i < rxLen; i++)
      {
        if(this.rxBuf[i] == str[pos])
        {
          pos++;
          if (pos == str.Length)
            return i - pos + 1;
        }
        else
        {
          // The match may start at any byte after the failed start, this one included.
          i -= pos;
          pos = 0;
        }
      }
      return -1;
    }

    /// <summary>
    /// Any nonzero longTimeout sets ReadTimeout to 100000 ms for this read and every later one.
    /// Returns the ASCII text before the first NewLine and removes both the line and the terminator.
    /// </summary>
    public String ReadLine(int longTimeout)
    { 
      if(longTimeout != 0)
        this.ReadTimeout = 100000;

      // wait for data to arrive
      int end = Environment.TickCount + ReadTimeout;

      while (Environment.TickCount < end)
      {
        // With fewer bytes than the terminator, no line can be complete, so it waits for a pulse.
        if (rxLen < NewLine.Length)
        {
          lock (rxWaitObj)
          {
            Monitor.Wait(rxWaitObj, ReadTimeout);
          }
        }
        else
        {
          lock (rxBuf)
          {
            int p = 0;
            while (true)
            {
              int lineEnd = IndexOf(NewLine, p);
              if (lineEnd == -1)
                break;

              // For "OK\r\nX" it returns "OK" and consumes 4 bytes, leaving "X" buffered.
              String str = Encoding.ASCII.GetString(rxBuf, 0, lineEnd);
              ConsumeBytes(lineEnd + NewLine.Length);
              return str;
            }
          }
        }
      }

      throw new TimeoutException("Timeout waiting for data");
    }

    public void Write(String text)
    {
      // Encoding.ASCII sends '?' for each char outside ASCII.
      Byte[] buffer = Encoding.ASCII.GetBytes(text);
      Write(buffer, 0, buffer.Length);
    }

    public void Log(string title, byte[] buffer, int offset, int count)
    {
      // Milliseconds since the last entry, padded to at least five digits, then the title and a
      // byte count of at least three digits. For example, 42 ms, "W" and 5 bytes give "00042
      // W(005): ". The prefix length sets the indent of the continuation lines in decodeBlock.
      string prefix = (Environment.TickCount - tickCount).ToString("D5") + " " + title + "(" + count.ToString("D3") + "): ";
      Debug.Write(prefix + decodeBlock(prefix.Length, buffer, offset, count));

      tickCount = Environment.TickCount;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
      // Logs before sending, so the entry appears even if _Write throws.
      if (DebugEnabled)
        Log("W", buffer, offset, count);

      _Write(buffer, offset, count);
    }

    public void WriteLine(String text)
    {
      Write(text + NewLine);
    }

#endregion
#region Helper functions

    /// <summary>
    /// The base getters and setters only store values. Being virtual, overrides can apply them to
    /// the device.
    /// </summary>
    public virtual Boolean RtsEnable { get { return _RtsEnable; } set { _RtsEnable = value; } }
    public virtual Boolean DtrEnable { get { return _DtrEnable; } set { _DtrEnable = value; } }
    public virtual Boolean Break { get { return _Break; } set { _Break = value; } }
    /// <summary>
    /// Set by the constructor. WaitPort compares it, resolved through SetupDI, with the requested
    /// port.
    /// </summary>
    public String PortName { get; set; }
    public virtual int BaudRate { get { return _BaudRate; } set { _BaudRate = value;  } }
    public virtual Parity Parity { get { return _Parity; } set { _Parity = value; } }
    public virtual StopBits StopBits { get { return _StopBits; } set { _StopBits = value; } }
    public virtual Handshake Handshake { get { return _Handshake; } set { _Handshake = value; } }
#endregion
  }
}
