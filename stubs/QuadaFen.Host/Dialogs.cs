// Part of the host: stands in for the platform's dialogs (the Android platform's PopupManager),
// which Page.DisplayAlert and Page.DisplayActionSheet ask for through MessagingCenter. An open
// dialog is on top of the screen until a button of it is tapped, or back cancels it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuadaFen.Host
{
    public class Dialogs
    {
        class Dialog
        {
            public string Title, Message;
            public List<string> Buttons;
            public Action<string> Answer;
            public Action Cancel;
        }

        readonly List<Dialog> open = new List<Dialog>();

        public Dialogs()
        {
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                open.Add(new Dialog
                {
                    Title = args.Title,
                    Buttons = new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).Where(b => b != null).ToList(),
                    Answer = args.SetResult,
                    // Back (or a touch outside) cancels with no answer.
                    Cancel = () => args.SetResult(null),
                }));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                open.Add(new Dialog
                {
                    Title = args.Title,
                    Message = args.Message,
                    Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList(),
                    Answer = button => args.SetResult(button == args.Accept),
                    Cancel = () => args.SetResult(false),
                }));
        }

        public bool IsOpen => open.Count > 0;

        /// <summary>Taps a button of the topmost dialog, by its text.</summary>
        public void Tap(string button)
        {
            var dialog = open.Last();
            if (!dialog.Buttons.Contains(button))
                throw new ArgumentException($"the dialog has no button '{button}'");
            open.Remove(dialog);
            dialog.Answer(button);
        }

        /// <summary>Back closes the topmost dialog.</summary>
        public void Back()
        {
            var dialog = open.Last();
            open.Remove(dialog);
            dialog.Cancel();
        }

        public void Print(StringBuilder text)
        {
            foreach (var dialog in open)
            {
                text.AppendLine("-- dialog" + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title));
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine(dialog.Message);
                text.AppendLine(string.Join(" | ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
        }
    }
}
