/*
 * Event data that carries a settable FileName string.
 */
using System;
namespace MisaLio.Client.FileIO
{
    public class FilePanelClosedEventArgs : EventArgs
    {
        public string FileName{get; set;}
    }
}
