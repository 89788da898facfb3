using System;

namespace Talrora.UI
{
    /// <summary>Raised by UIAsyncTexture when its texture is set; tells whether the texture was already loaded.</summary>
    public class TextureLoadCompleteEventArgs : EventArgs
    {
        public TextureLoadCompleteEventArgs(bool wasAlreadyLoaded)
        {
            WasAlreadyLoaded = wasAlreadyLoaded;
        }

        public bool WasAlreadyLoaded { get; private set; }
    }
}
