using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives forms and the ink surface as a user does: mouse messages through the control's own
/// WndProc (Shift held is the pen turned over), and answers to modal dialogs.
/// </summary>
static class Surface
{
    const int WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202;
    const int MK_LBUTTON = 0x0001, MK_SHIFT = 0x0004;
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Presses at the first point, moves through the others and releases at the last.
    /// </summary>
    public static void Drag(Control surface, bool shift, params Point[] points)
    {
        Send(surface, WM_LBUTTONDOWN, MK_LBUTTON, shift, points[0]);
        for (int i = 1; i < points.Length; i++)
        {
            Send(surface, WM_MOUSEMOVE, MK_LBUTTON, shift, points[i]);
        }
        Send(surface, WM_LBUTTONUP, 0, shift, points[points.Length - 1]);
    }

    public static void Hover(Control surface, bool shift, Point point)
    {
        Send(surface, WM_MOUSEMOVE, 0, shift, point);
    }

    /// <summary>
    /// Points from (x0, y0) to (x1, y1), one every 10 pixels.
    /// </summary>
    public static Point[] Line(int x0, int y0, int x1, int y1)
    {
        int steps = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0)) / 10;
        Point[] points = new Point[steps + 1];
        for (int i = 0; i <= steps; i++)
        {
            points[i] = new Point(x0 + (x1 - x0) * i / steps, y0 + (y1 - y0) * i / steps);
        }
        return points;
    }

    static void Send(Control surface, int msg, int buttons, bool shift, Point point)
    {
        Message m = Message.Create(surface.Handle, msg, (IntPtr)(buttons | (shift ? MK_SHIFT : 0)), (IntPtr)((point.Y << 16) | point.X));
        Call(surface, "WndProc", m);
    }

    /// <summary>
    /// Answers the next modal dialog of type T once it shows; dispose the timer returned to stop waiting.
    /// </summary>
    public static Timer Answer<T>(Action<T> answer) where T : Form
    {
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is T && form.Visible && form.DialogResult == DialogResult.None)
                {
                    timer.Dispose();
                    answer((T)form);
                    return;
                }
            }
        };
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Clicks the dialog's button that gives the result.
    /// </summary>
    public static void Click(Form dialog, DialogResult result)
    {
        foreach (Control control in dialog.Controls)
        {
            if (control is Button && ((Button)control).DialogResult == result)
            {
                ((Button)control).PerformClick();
                return;
            }
        }
        throw new InvalidOperationException("No button for " + result);
    }

    public static T Get<T>(object target, string name)
    {
        Type type = (target as Type) ?? target.GetType();
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, Private);
            if (field != null)
            {
                return (T)field.GetValue(target is Type ? null : target);
            }
        }
        throw new MissingFieldException(name);
    }

    public static object Call(object target, string name, params object[] args)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            foreach (MethodInfo method in type.GetMethods(Private))
            {
                if (method.Name == name && method.GetParameters().Length == args.Length)
                {
                    return method.Invoke(target, args);
                }
            }
        }
        throw new MissingMethodException(name);
    }

    /// <summary>
    /// A menu or button handler, as its click calls it.
    /// </summary>
    public static void Click(object form, string handler, object sender = null)
    {
        Call(form, handler, sender, EventArgs.Empty);
    }
}
