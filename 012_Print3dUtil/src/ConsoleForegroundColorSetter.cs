/*
 * Sets the console foreground colour for the span of a using block and restores the previous
 * colour when disposed.
 */
using System;

namespace Print3dUtil
{
    internal struct ConsoleForegroundColorSetter : IDisposable
    {
        private readonly ConsoleColor _savedColor;

        public ConsoleForegroundColorSetter(ConsoleColor color)
        {
            _savedColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
        }

        public void Dispose() => Console.ForegroundColor = _savedColor;
    }
}
