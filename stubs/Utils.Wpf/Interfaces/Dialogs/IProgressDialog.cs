// Stand-in for Utils.Wpf, which no registry here serves: an open progress dialog; disposing it closes it.
using System;

namespace Utils.Wpf.Interfaces.Dialogs
{
    public interface IProgressDialog : IDisposable
    {
        int Value { get; set; }

        string Message { get; set; }

        int Min { get; set; }

        int Max { get; set; }
    }
}
