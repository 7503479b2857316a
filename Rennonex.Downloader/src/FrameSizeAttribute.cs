/*
 * Attribute holding a frame height, which GetFrameHeight reads back through reflection.
 */
using System;

namespace Rennonex.Downloader;

public class FrameSizeAttribute : Attribute
{
    public int Height { get; private set; }

    public FrameSizeAttribute(int height)
    {
        Height = height;
    }
}
