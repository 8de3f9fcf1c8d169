// Stand-in for the host client's common and window-facing SDK. The wizard model, commands and dialogs exist so
// that the plug-ins' wizards compile; ViewControl is a WPF UserControl so their XAML builds. None of it shows
// a window here.
using System.ComponentModel;
using System.Text;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string Translate(string key);
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "https://help.invalid/timelines/exchange-calendar";
        public const string HelpAddGoogleTimeline = "https://help.invalid/timelines/google-calendar";
        public const string HelpAddOutlookTimeline = "https://help.invalid/timelines/outlook-calendar";
    }

    public readonly record struct DateTimeRange(DateTime From, DateTime To);

    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => HostStandIn.HostLog.Write("error", exception.ToString());
    }

    /// <summary>MurmurHash3 (x86, 32 bit, seed 0) of a string's UTF-8 bytes: a stable colour for a name.</summary>
    public static class MurMurHash3
    {
        public static int HashString(string text)
        {
            var data = Encoding.UTF8.GetBytes(text ?? "");
            const uint c1 = 0xcc9e2d51, c2 = 0x1b873593;
            uint h = 0;
            int blocks = data.Length / 4;
            for (int i = 0; i < blocks; i++)
            {
                uint k = BitConverter.ToUInt32(data, i * 4);
                k = RotateLeft(k * c1, 15) * c2;
                h = RotateLeft(h ^ k, 13) * 5 + 0xe6546b64;
            }
            uint tail = 0;
            int rest = data.Length & 3;
            for (int i = rest - 1; i >= 0; i--)
                tail = (tail << 8) | data[blocks * 4 + i];
            if (rest > 0)
                h ^= RotateLeft(tail * c1, 15) * c2;
            h ^= (uint)data.Length;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return unchecked((int)h);
        }

        private static uint RotateLeft(uint x, int r) => (x << r) | (x >> (32 - r));
    }

    public interface ITimelineFactory
    {
        /// <summary>A new timeline of the registered type.</summary>
        Timeline CreateTimeline(string typeName, string genericTypeName);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public enum Texts
    {
        ExchangeCalendarMVVM_Wizard_AddDefaultTitle,
        ExchangeCalendarMVVM_Wizard_AddDefaultUpdateInterval
    }

    /// <summary>The host's texts and stored secrets. The stand-in has no translations and keeps passwords as given.</summary>
    public interface IPE
    {
        string GetText(Texts text, object[] args);

        string DecryptPassword(string encrypted);
    }
}

namespace Finkit.ManicTime.Client
{
    public static class ThreadHelper
    {
        public static void StartThread(Action action) => new Thread(() => action()) { IsBackground = true }.Start();
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }

    public enum MessageButtons
    {
        Cancel
    }

    public static class MessageDialog
    {
        public static void ShowError(Exception error)
        {
            if (error != null)
                HostStandIn.HostLog.Write("dialog", error.Message);
        }
    }
}

namespace Finkit.ManicTime.Client.Views
{
    using Finkit.ManicTime.Client.Main.Views;

    public class TimelineEditorWizardState
    {
        /// <summary>The timeline being edited; null when a new one is added.</summary>
        public Timeline Timeline { get; set; }

        public string TimelineTitle => Timeline?.Name;

        public double TimelineUpdateIntervalTime => Timeline?.MaxProcessingInterval.TotalMinutes ?? 0;

        public List<Timeline> NewTimelines { get; } = new();

        public List<Timeline> ChangedTimelines { get; } = new();
    }

    public class WizardHost
    {
        public bool CanGoBack { get; set; } = true;
    }

    /// <summary>One page of a wizard.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; }

        public WizardHost Wizard { get; } = new();

        public string NextPageButtonText { get; set; }

        public string NameTextBoxText { get; set; }

        public string HelpTopic { get; set; }

        public string HelpHref { get => HelpTopic; set => HelpTopic = value; }

        public string HelpButtonWebLink { get => HelpTopic; set => HelpTopic = value; }

        public bool IsNextEnabled { get; set; } = true;

        public MessageButtons Result { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void NotifyCanMoveToNextPage() => OnPropertyChanged(nameof(IsNextEnabled));

        /// <summary>Tells the view one property changed, or all when no name is given.</summary>
        protected void OnPropertyChanged(string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
