using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValriZo.Tests
{
    /// <summary>
    /// Closes every message box that the library shows (under Xvfb a box waits for a click) and
    /// records the caption of each.
    /// </summary>
    static class Boxes
    {
        static readonly List<string> captions = new List<string>();
        static readonly HashSet<Form> closed = new HashSet<Form>();

        static Boxes()
        {
            new Thread(() =>
            {
                while (true)
                {
                    Form[] forms;
                    try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                    catch (InvalidOperationException) { continue; }
                    foreach (Form f in forms.Where(f => f.GetType().Name.Contains("MessageBox") && closed.Add(f)))
                    {
                        lock (captions) captions.Add(f.Text);
                        f.BeginInvoke(new Action(f.Close));
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The captions of the boxes that the action showed.</summary>
        public static string[] During(Action action)
        {
            int before;
            lock (captions) before = captions.Count;
            action();
            Thread.Sleep(150);
            lock (captions) return captions.Skip(before).ToArray();
        }
    }
}
