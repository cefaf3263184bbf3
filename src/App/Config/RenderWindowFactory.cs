/*
 * Returns a new RenderWindow; its GL window is created later by Initialise.
 */
using Devices;

namespace App.Config
{
    public static class RenderWindowFactory
    {
        public static RenderWindow Create()
        {
            return new RenderWindow();
        }
    }
}
