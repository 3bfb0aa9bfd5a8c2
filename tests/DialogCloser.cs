using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Norvevo.Tests
{
    /// <summary>
    /// Answers each modal dialog that code under test opens on this thread, the way a user would
    /// press one of its buttons, and records which dialogs were shown.
    /// </summary>
    public sealed class DialogCloser : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        private readonly Timer timer = new Timer();

        public DialogCloser(Func<Form, DialogResult> answer)
        {
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (form.Modal && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        Shown.Add(form.GetType().Name);
                        form.DialogResult = answer(form);
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
