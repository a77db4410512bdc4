using System;

namespace Example
{
    /// <summary>
    /// Plays the engine's part; the scene is built once the example issue lands.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine("The example scene is not built yet.");
            return 0;
        }
    }
}
