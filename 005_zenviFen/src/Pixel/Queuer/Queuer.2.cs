using System;

namespace Pixel.Queuer
{
    /// <summary>
    /// Handler signature taking the sender and queue event arguments.
    /// </summary>
    public delegate void QueuerEventHandler(Object source, QueuerEventArgs args);
}

namespace zenviFen
{
    /// <summary>
    /// Callback that receives data as a string.
    /// </summary>
    public delegate void OnReciveHendler(string data);
}
