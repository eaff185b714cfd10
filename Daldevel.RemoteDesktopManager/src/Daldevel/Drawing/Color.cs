namespace Daldevel.Drawing
{
    /// <summary>
    /// An RGB colour.
    /// </summary>
    public struct Color
    {
        public Color(byte red, byte green, byte blue)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }
}
