using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Shared
{
	public class Image
	{
        private static void ConvertARGBToGrayscale(int[] argb, int width, int height)
        {
            int size = width * height;

            for (int i = 0; i < size; i++)
            {
                // red, green, blue composed in 8 bits for each: 0x00RRGGBB
                int red = ((argb[i] >> 16) & 0xFF);
                int green = ((argb[i] >> 8) & 0xFF);
                int blue = ((argb[i]) & 0xFF);

                // BEST CALCULATION OF GRAYSCALE
                int gray = ((red * 19) + (green * 38) + (blue * 7) >> 6) & 0xFF;

                argb[i] = gray; // 0x000000GG
            }
        }
		
        /**
         * This method takes an integer array and applies the Floyd-Steinberg algorithm
         * on it. The Floyd-Steinberg algorithm finds the most similar representation of color
         * to a given a pixel value, after it is calculated, it adds the corresponding 
         * difference by a certain distribution in next pixels.
         */
        private static void DitherImageByFloydSteinberg(int[] grayscale, int width, int height)
        {
            int widthBound = width - 1;
            int heightBound = height - 1;
            
            // Experiment with these distribution factors, but make sure they add up to 16
            int[] factors = { 3, 5, 1 };
            
            // For each pixel:
            for (int y = 0, i = 0; y < height; y++) 
            {
                for (int x = 0; x < width; x++, i++) 
                {
                    int oldPixel = grayscale[i];
                    
                    // 255 - 128 (threshold) = 127
                    if (oldPixel < 128) 
                    {
                        // Brighten according to black & white
                        grayscale[i] = 0;
                    } 
                    else 
                    {
                        // Brighten according to black & white
                        grayscale[i] = 255;
                        // After this, oldPixel holds the quantization error: the original value
                        // for black, or value minus 255 (zero or less) for white.
                        oldPixel = oldPixel - 255;
                    }

                    // Process near pixels with distributing difference between old pixel value and new pixel value:
                    if (x != widthBound) 
                    {
                        //   * 7/16
                        int newPixelSide = grayscale[i + 1] + (oldPixel * 7 / 16);
                        // Neighbours are clamped to 0-255 after each added error, so error is lost
                        // at the extremes rather than carried on.
                        newPixelSide = newPixelSide < 0 ? 0 : newPixelSide > 255 ? 255 : newPixelSide;

                        // Brighten according to black & white
                        grayscale[i + 1] = newPixelSide;
                    }

                    if (y != heightBound) 
                    {
                        // cursor indexes factors in step with x1 = -1, 0, 1; the bounds check
                        // skips columns outside the row at the edges.
                        for (int x1 = -1, cursor = 0; x1 <= 1; x1++, cursor++) 
                        {
                            if ((x + x1 >= 0) && (x + x1 < width)) 
                            {
                                int newPixelBottom = grayscale[i + width + x1] + (oldPixel * factors[cursor] / 16);
                                newPixelBottom = newPixelBottom < 0 ? 0 : newPixelBottom > 255 ? 255 : newPixelBottom;

                                // Brighten according to black & white
                                grayscale[i + width + x1] = newPixelBottom;
                            }
                        }
                    }
                }
            }
        }

		public static int[] DitherImage(System.Drawing.Bitmap bitmap)
		{
			// Locking as 32bpp RGB gives one int per pixel, with the row stride equal to width *
			// 4, so the flat copy matches width * height.
			PixelFormat compatableFormat = PixelFormat.Format32bppRgb;
			Rectangle area = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			BitmapData data = bitmap.LockBits(area, ImageLockMode.ReadOnly, compatableFormat);
			IntPtr original = data.Scan0;
			int[] argb = new int[bitmap.Width * bitmap.Height];
			System.Runtime.InteropServices.Marshal.Copy(original, argb, 0, argb.Length);
			bitmap.UnlockBits(data);

			ConvertARGBToGrayscale(argb, bitmap.Width, bitmap.Height);
			DitherImageByFloydSteinberg(argb, bitmap.Width, bitmap.Height);

			return argb;
		}

		public const int ALIGN_LEFT		= 0;
		public const int ALIGN_CENTER	= 1;
		public const int ALIGN_RIGHT	= 2;
		
		public static byte[] ToBlackAndWhite(Bitmap bitmap, out int lineSize, bool inverse)
		{
			int[] argb = DitherImage(bitmap);

			// Each row is padded up to whole bytes; example: width 10 gives 2 bytes per row.
			lineSize = bitmap.Width / 8;
			if (bitmap.Width % 8 > 0) lineSize++;

			byte[] pixels = new byte[lineSize * bitmap.Height];
			for (int i = 0; i < bitmap.Height; i++)
			{
				for (int j = 0; j < bitmap.Width; j++)
				{
					if (inverse)
					{
						// Dark pixels set bits; inverse puts the leftmost pixel in the high bit
						// (128 >> 0), otherwise in the low bit (1 << 0).
						if (argb[i * bitmap.Width + j] < 128)
							pixels[i * lineSize + (j >> 3)] |= (byte)(128 >> (j & 7));
					}
					else
					{
						if (argb[i * bitmap.Width + j] < 128)
							pixels[i * lineSize + (j >> 3)] |= (byte)(1 << (j & 7));
					}
				}
			}

			return pixels;
		}
	}
}
