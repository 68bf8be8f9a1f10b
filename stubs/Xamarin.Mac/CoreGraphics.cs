// Stand-in for Xamarin.Mac (CoreGraphics): plain geometry values; not Xamarin's or Apple's code.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGSize
    {
        public NFloat Width;
        public NFloat Height;

        public CGSize(NFloat width, NFloat height)
        {
            Width = width;
            Height = height;
        }

        public CGSize(double width, double height) : this((NFloat)width, (NFloat)height)
        {
        }

        public override string ToString()
        {
            return "{Width=" + Width + ", Height=" + Height + "}";
        }
    }

    public struct CGRect
    {
        public NFloat X;
        public NFloat Y;
        public NFloat Width;
        public NFloat Height;

        public CGRect(NFloat x, NFloat y, NFloat width, NFloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(double x, double y, double width, double height) : this((NFloat)x, (NFloat)y, (NFloat)width, (NFloat)height)
        {
        }

        public CGSize Size
        {
            get { return new CGSize(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }

        public NFloat Right => X + Width;

        public NFloat Bottom => Y + Height;
    }
}
