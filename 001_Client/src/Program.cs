using System;

namespace Client
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Gtk.Application.Init();
            return 0;
        }
    }
}
