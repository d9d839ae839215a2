namespace PSTConverterWizard
{
    public partial class MainWindow
    {
    }
}
