// Stand-in for the phone's WriteableBitmap: no renderer is rebuilt. Render keeps what it is given, and
// SaveJpeg writes, in place of JPEG pixels, the picture as plain text: the background colour, then each
// text block's top margin and text, so that a tile picture can be read. As on the phone, it can only be
// made on the UI thread, here while the dispatcher's queue runs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace System.Windows.Media.Imaging
{
	public class WriteableBitmap
	{
		readonly List<UIElement> Rendered = new List<UIElement>();

		public WriteableBitmap(int pixelWidth, int pixelHeight)
		{
			if (!Deployment.Current.Dispatcher.OnUIThread)
				throw new UnauthorizedAccessException("Invalid cross-thread access.");
		}

		public void Render(UIElement element, object transform)
		{
			Rendered.Add(element);
		}

		public void Invalidate()
		{
		}

		public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
		{
			StreamWriter Writer = new StreamWriter(targetStream);
			foreach (UIElement Element in Rendered)
			{
				if (Element is Rectangle)
					Writer.WriteLine("background " + ((Rectangle)Element).Fill.Color);
				if (Element is StackPanel)
					foreach (TextBlock Text in ((StackPanel)Element).Children.OfType<TextBlock>())
						Writer.WriteLine(Text.Margin.Top + " " + Text.Text);
			}
			Writer.Flush();
		}
	}
}
