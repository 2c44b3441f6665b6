using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IMoto;
using ZXing;

namespace Moto
{
	/// <summary>
	/// Images, icons and control helpers. Resource images are the PNG files
	/// Images/&lt;type&gt;/&lt;name&gt;.png of the common storage folder; barcodes are Code 128.
	/// </summary>
	public class Graphics
	{
		private static MotoColor motoColor;

		/// <summary>
		/// The program's icon.
		/// </summary>
		public static Icon MotoIcon
		{
			get
			{
				Assembly program = Assembly.GetEntryAssembly();
				return (program != null ? Icon.ExtractAssociatedIcon(program.Location) : null) ?? SystemIcons.Application;
			}
		}

		public static Image MotoLogo
		{
			get { return MotoIcon.ToBitmap(); }
		}

		public static MotoColor MotoColor
		{
			get { return motoColor; }
			set { motoColor = value; }
		}

		/// <summary>
		/// The resource image, or null when there is none.
		/// </summary>
		public static Image FindResourceImage(ResourceImageType type, string name)
		{
			string path = Path.Combine(Path.Combine(Path.Combine(File.CommonStorageDir, "Images"), type.ToString()), name + ".png");
			return System.IO.File.Exists(path) ? Image.FromFile(path) : null;
		}

		/// <summary>
		/// The whole primary screen.
		/// </summary>
		public static Image ScreenShot()
		{
			Rectangle bounds = Screen.PrimaryScreen.Bounds;
			Bitmap shot = new Bitmap(bounds.Width, bounds.Height);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shot))
			{
				g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
			}
			return shot;
		}

		/// <summary>
		/// The serial number as a Code 128 barcode with its text under it.
		/// </summary>
		public static Image Barcode(string serialNumber)
		{
			BarcodeWriter writer = new BarcodeWriter
			{
				Format = BarcodeFormat.CODE_128,
				Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 120, Margin = 10, PureBarcode = false },
			};
			return writer.Write(serialNumber);
		}

		public static Image ResizeImage(Image image, PictureBox box, bool maintainAspectRatio)
		{
			if (!maintainAspectRatio)
			{
				return ResizeImage(image, box.Size);
			}
			double scale = Math.Min((double)box.Width / image.Width, (double)box.Height / image.Height);
			return ResizeImage(image, new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))));
		}

		public static Image ResizeImage(Image image, Size newSize)
		{
			return new Bitmap(image, newSize);
		}

		/// <summary>
		/// The images one under the other, on white.
		/// </summary>
		public static Image JoinImages(List<Image> images)
		{
			Bitmap joined = new Bitmap(Math.Max(1, images.Max(i => i.Width)), Math.Max(1, images.Sum(i => i.Height)));
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(joined))
			{
				g.Clear(Color.White);
				int top = 0;
				foreach (Image image in images)
				{
					g.DrawImage(image, 0, top, image.Width, image.Height);
					top += image.Height;
				}
			}
			return joined;
		}

		/// <summary>
		/// Gives the new control the base control's look and place.
		/// </summary>
		public static void CloneControl(Control baseControl, Control newControl)
		{
			newControl.Size = baseControl.Size;
			newControl.Location = baseControl.Location;
			newControl.Anchor = baseControl.Anchor;
			newControl.Dock = baseControl.Dock;
			newControl.Font = baseControl.Font;
			newControl.ForeColor = baseControl.ForeColor;
			newControl.BackColor = baseControl.BackColor;
			newControl.Text = baseControl.Text;
			newControl.Visible = baseControl.Visible;
		}

		public static void TextInvoke(Control control, string text)
		{
			TextInvoke(control, text, false);
		}

		/// <summary>
		/// Sets the control's text from any thread; with addHover the text is also its tool tip.
		/// </summary>
		public static void TextInvoke(Control control, string text, bool addHover)
		{
			ControlInvoke(control, () =>
			{
				control.Text = text;
				if (addHover)
				{
					new ToolTip().SetToolTip(control, text);
				}
			});
		}

		public static ProcessUpdate TextSetter(Control control)
		{
			return text => TextInvoke(control, text);
		}

		/// <summary>
		/// Runs the method on the control's thread.
		/// </summary>
		public static void ControlInvoke(Control control, Action method)
		{
			if (control.InvokeRequired)
			{
				control.Invoke(method);
			}
			else
			{
				method();
			}
		}
	}
}
