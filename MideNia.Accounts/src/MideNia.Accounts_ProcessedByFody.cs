using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.CodeDom.Compiler;

namespace MideNia.Accounts
{
    [StructLayout (LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerNonUserCode]
    [GeneratedCode ("PropertyChanged.Fody", "4.1.0.0")]
    static class PropertyChangedEventArgsStore
    {
        internal static readonly PropertyChangedEventArgs ConfirmPassword = new PropertyChangedEventArgs ("ConfirmPassword");
        internal static readonly PropertyChangedEventArgs CurrentPassword = new PropertyChangedEventArgs ("CurrentPassword");
        internal static readonly PropertyChangedEventArgs NewPassword = new PropertyChangedEventArgs ("NewPassword");
        internal static readonly PropertyChangedEventArgs Password = new PropertyChangedEventArgs ("Password");
        internal static readonly PropertyChangedEventArgs PasswordChanging = new PropertyChangedEventArgs ("PasswordChanging");
        internal static readonly PropertyChangedEventArgs StaySignedIn = new PropertyChangedEventArgs ("StaySignedIn");
        internal static readonly PropertyChangedEventArgs UnsuccessfulPasswordChange = new PropertyChangedEventArgs ("UnsuccessfulPasswordChange");
        internal static readonly PropertyChangedEventArgs UnsuccessfulSignIn = new PropertyChangedEventArgs ("UnsuccessfulSignIn");
    }
}

internal class MideNiaAccounts_ProcessedByFody
{
    internal const string FodyVersion = "6.6.4.0";
    internal const string PropertyChanged = "4.1.0.0";
}
