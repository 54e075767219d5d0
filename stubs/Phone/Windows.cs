// Stand-ins for the phone's Silverlight UI classes that the agent calls, System.Windows and below. The
// dispatcher queues what it is given, and the phone stand-in runs the queue in order after the agent
// returns, as the UI thread would; OnUIThread tells whether that queue is running, and NotifyComplete
// empties it. The UI elements only hold what the agent sets; nothing is drawn (see
// WriteableBitmap). Application's UnhandledException is there for the agent to subscribe to.
using System;
using System.Collections.Generic;

namespace System.Windows
{
	public class Dispatcher
	{
		internal readonly Queue<Action> Queued = new Queue<Action>();

		internal bool OnUIThread { get; private set; }

		public void BeginInvoke(Action action)
		{
			Queued.Enqueue(action);
		}

		internal void Run()
		{
			OnUIThread = true;
			try
			{
				while (Queued.Count > 0)
					Queued.Dequeue()();
			}
			finally
			{
				OnUIThread = false;
			}
		}
	}

	public class Deployment
	{
		public static Deployment Current { get; } = new Deployment();

		public Dispatcher Dispatcher { get; } = new Dispatcher();
	}

	public class Application
	{
		public Application()
		{
			Current = this;
		}

		public static Application Current { get; private set; }

		public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
	}

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
	}

	public enum Visibility
	{
		Visible
	}

	public struct Thickness
	{
		public Thickness(double left, double top, double right, double bottom)
		{
			Top = top;
		}

		public double Top { get; }
	}

	public struct FontWeight
	{
	}

	public static class FontWeights
	{
		public static FontWeight Normal { get; } = new FontWeight();
	}

	public class UIElement
	{
		public double Width { get; set; }
		public double Height { get; set; }
	}
}

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public static class Colors
	{
		public static Color White { get; } = new Color { A = 255, R = 255, G = 255, B = 255 };
		public static Color Red { get; } = new Color { A = 255, R = 255 };
	}

	public class SolidColorBrush
	{
		public SolidColorBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; }
	}
}

namespace System.Windows.Controls
{
	public class StackPanel : UIElement
	{
		public List<UIElement> Children { get; } = new List<UIElement>();
	}

	public class TextBlock : UIElement
	{
		public System.Windows.Media.SolidColorBrush Foreground { get; set; }
		public double FontSize { get; set; }
		public FontWeight FontWeight { get; set; }
		public string Text { get; set; }
		public Thickness Margin { get; set; }
	}
}

namespace System.Windows.Shapes
{
	public class Rectangle : UIElement
	{
		public System.Windows.Media.SolidColorBrush Fill { get; set; }
	}
}
