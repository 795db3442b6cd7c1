/*
 * Starts the WPF app by showing a message box for unhandled domain exceptions, reading up to four
 * positional command-line arguments and applying them to a new main window. The window loads the
 * assembly first, then connects only when both an address and a parsable port were given.
 */
using System;

namespace ApiClient.UI;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    public App()
    {
        AppDomain.CurrentDomain.UnhandledException += UnhandledDomainException;
    }

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);

        string? assemblyFile = null;
        string? serverAddress = null;
        int? serverPort = null;
        bool useDatagrams = false;

        if (e.Args.Length >= 1)
        {
            assemblyFile = e.Args[0];
            // With only two arguments, the second one is ignored and just the assembly loads.
            if (e.Args.Length >= 3)
            {
                serverAddress = e.Args[1];
                // A port that does not parse leaves serverPort null, which skips the connection.
                if (int.TryParse(e.Args[2], out int port))
                {
                    serverPort = port;
                }

                if (e.Args.Length >= 4)
                {
                    // Accepts "true"/"false" or an integer, so 2 turns datagrams on and 0 leaves
                    // them off.
                    if (bool.TryParse(e.Args[3], out bool useDg))
                    {
                        useDatagrams = useDg;
                    }
                    else if (int.TryParse(e.Args[3], out int useDgInt))
                    {
                        useDatagrams = useDgInt > 0;
                    }
                }
            }
        }

        MainWindow mainWindow = new();
        mainWindow.Show();

        mainWindow.Log.Info("Command Line Options: assemblyName [serverAddress] [serverPort] [useDatagrams]");
        mainWindow.Log.Info($"Running with: {assemblyFile} [{serverAddress}] [{serverPort}] [{useDatagrams}]");

        // update flag.
        mainWindow.UseDatagrams = useDatagrams;

        if (assemblyFile != null)
        {
            mainWindow.LoadAssemblyFile(assemblyFile);
        }

        if (serverAddress != null && serverPort != null)
        {
            mainWindow.TheServerAddress = serverAddress;
            mainWindow.TheServerPort = serverPort.Value;

            if (mainWindow.ConnectedCommand.CanExecute(default))
            {
                mainWindow.ConnectedCommand.Execute(true);
            }
        }
    }

    private static void UnhandledDomainException(object sender, UnhandledExceptionEventArgs e)
    {
        // The null-conditional still shows a message when no exception object is supplied.
        System.Windows.MessageBox.Show("Unhandled exception occurred: " + e.ExceptionObject?.ToString());
    }

}
