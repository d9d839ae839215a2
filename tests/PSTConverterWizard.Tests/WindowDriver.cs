using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PSTConverterWizard;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives a shown MainWindow from a test: reads and writes its private members, pumps its
/// messages, and answers its message boxes (every modal form is closed as it appears).
/// </summary>
sealed class WindowDriver : IDisposable
{
    public readonly MainWindow Window = new MainWindow();
    private readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer();
    public int DialogsClosed;
    /// <summary>Answers the program's own dialogs (not message or file boxes) instead of closing them.</summary>
    public Action<Form> AnswerDialog;
    /// <summary>Answers a Yes/No message box with Yes instead of closing it.</summary>
    public bool AnswerYes;

    public WindowDriver()
    {
        dialogCloser.Interval = 50;
        dialogCloser.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
                if (form.Modal && AnswerDialog != null && form.GetType() != typeof(Form) && !form.GetType().FullName.StartsWith("System."))
                {
                    Form dialog = form;
                    form.BeginInvoke(new MethodInvoker(() => AnswerDialog(dialog)));
                    DialogsClosed++;
                    return;
                }
                else if (form.Modal)
                {
                    Button yes = AnswerYes ? form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Yes") : null;
                    form.BeginInvoke(yes != null ? new MethodInvoker(yes.PerformClick) : form.Close);
                    DialogsClosed++;
                    return;
                }
        };
        dialogCloser.Start();
        Window.Show();
        Application.DoEvents();
    }

    public T Get<T>(string name)
    {
        return (T)typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Window);
    }

    public void Set(string name, object value)
    {
        typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Window, value);
    }

    public object Call(string name, params object[] args)
    {
        return typeof(MainWindow).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
            Array.ConvertAll(args, a => a.GetType()), null).Invoke(Window, args);
    }

    public void Click(string button)
    {
        Get<Button>(button).PerformClick();
        Application.DoEvents();
    }

    public void PumpUntil(Func<bool> done, int seconds = 60)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end) throw new TimeoutException();
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Steps 1 to 3 with the given store files picked (the files mode), ends on step 4
    /// with the target chosen.</summary>
    public void ToTargetStep(int exportMode, params string[] storeFiles)
    {
        Click("startButton");
        Get<RadioButton>("fileModeRadio").Checked = true;
        OpenFileDialog picker = Get<OpenFileDialog>("openPstDialog");
        picker.Multiselect = true;
        picker.FileName = storeFiles[0];
        Set("filesPicked", true);
        Click("startButton");
        PumpUntil(() => Get<Button>("startButton").Enabled);
        Click("startButton");
        Get<ComboBox>("formatCombo").SelectedIndex = exportMode;
    }

    /// <summary>Presses the run button and waits until the run is over (ResetUiState enables the
    /// combo again and clears workerThread) and its closing message boxes are answered.</summary>
    public void Run()
    {
        Click("actionButton");
        PumpUntil(() => Get<ComboBox>("formatCombo").Enabled && !Get<BackgroundWorker>("scanWorker").IsBusy && Get<Thread>("workerThread") == null);
        DateTime settled = DateTime.Now.AddMilliseconds(500);
        PumpUntil(() => DateTime.Now > settled);
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "wizard-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>A calendar store in the EseView stand-in's format: the table messages, one row
    /// an appointment that starts and ends at the given time, and the second table that
    /// ConvertStoreCalendar reads. Tables and columns are named as the string table names them
    /// (blank).</summary>
    public static string NewStore(string folder, string name, params string[] starts)
    {
        string path = folder + "\\" + name;
        File.WriteAllText(path, "messages\n \n" + string.Join("\n", starts) + "\n\n \n \n");
        return path;
    }

    public void Dispose()
    {
        dialogCloser.Stop();
        Set("isStopRequested", false);
        Window.Dispose();
    }
}
