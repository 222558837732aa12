/*
 * Shows the wait cursor across the application during a using block. It saves the previous
 * override and restores it on Dispose, so nested uses unwind in order.
 */
using System;
using System.Windows.Input;

namespace DalvaZa
{
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }

 
}
