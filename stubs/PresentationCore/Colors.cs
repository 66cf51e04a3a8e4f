// A plain stand-in for WPF's PresentationCore, which Mono does not have: only the colours that
// AlraRex.CoreLibrary.Extentions reads. The WPF projects compile against the real assembly.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return new Color { A = 255, R = 255, G = 255, B = 255 }; }
        }

        public static Color Black
        {
            get { return new Color { A = 255 }; }
        }
    }
}
