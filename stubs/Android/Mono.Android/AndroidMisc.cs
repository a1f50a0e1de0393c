// Stand-in for small parts of Mono.Android: Android.Runtime, Android.Util (log), Android.Views, Android.Widget (toasts), Android.Provider and the manifest permission names.
using System;
using System.Collections.Generic;

namespace Android
{
    /// <summary>
    /// Names from the app manifest.
    /// </summary>
    public static class Manifest
    {
        /// <summary>
        /// Permission names.
        /// </summary>
        public static class Permission
        {
            /// <summary>Post notifications.</summary>
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            /// <summary>Record audio.</summary>
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// Refreshes resource ids of library projects (nothing to refresh on this device).
    /// </summary>
    public static class ResourceIdManager
    {
        /// <summary>Refreshes resource ids.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>
    /// An exception raised from Java code.
    /// </summary>
    public class RaiseThrowableEventArgs : EventArgs
    {
        /// <summary>A throwable event.</summary>
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>The exception.</summary>
        public Exception Exception { get; }

        /// <summary>Whether a handler dealt with it.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Process-wide Android hooks.
    /// </summary>
    public static class AndroidEnvironment
    {
        /// <summary>Raised for exceptions thrown from Java code.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Raises <see cref="UnhandledExceptionRaiser"/>.</summary>
        public static void RaiseThrowable(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }

    /// <summary>Marks a parameter bound from a Java int enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    /// <summary>
    /// The device log (logcat): lines go to standard error, and are kept for reading back.
    /// </summary>
    public static class Log
    {
        /// <summary>Lines written so far.</summary>
        public static List<string> Lines { get; } = new List<string>();

        /// <summary>Error line.</summary>
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        /// <summary>Warning line.</summary>
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        /// <summary>Info line.</summary>
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        /// <summary>Verbose line.</summary>
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            lock (Lines)
            {
                Lines.Add(line);
            }

            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Views
{
    /// <summary>Soft keyboard modes.</summary>
    [Flags]
    public enum SoftInput
    {
        /// <summary>Resize the window for the keyboard.</summary>
        AdjustResize = 0x10,
    }

    /// <summary>
    /// Base of native views.
    /// </summary>
    public class View : Java.Lang.Object
    {
        /// <summary>A view in a context.</summary>
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        /// <summary>The context.</summary>
        public Android.Content.Context Context { get; }

        /// <summary>The background.</summary>
        public Android.Graphics.Drawables.Drawable Background { get; set; }

        /// <summary>Whether scrollbars fade out when not scrolling.</summary>
        public bool ScrollbarFadingEnabled { get; set; } = true;
    }
}

namespace Android.Widget
{
    /// <summary>Toast durations.</summary>
    public enum ToastLength
    {
        /// <summary>Short.</summary>
        Short = 0,
        /// <summary>Long.</summary>
        Long = 1,
    }

    /// <summary>
    /// A short message shown over the screen; shown ones are kept for the host.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        /// <summary>Toasts shown so far.</summary>
        public static List<Toast> Shown { get; } = new List<Toast>();

        /// <summary>The text.</summary>
        public string Text { get; }

        /// <summary>The duration.</summary>
        public ToastLength Duration { get; }

        /// <summary>A toast with text.</summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        /// <summary>Shows the toast.</summary>
        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }
        }
    }

    /// <summary>
    /// A text box.
    /// </summary>
    public class TextView : Android.Views.View
    {
        /// <summary>A text view in a context.</summary>
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>Drawables at the start, top, end and bottom.</summary>
        public Android.Graphics.Drawables.Drawable[] CompoundDrawablesRelative { get; } = new Android.Graphics.Drawables.Drawable[4];

        /// <summary>Sets the drawables at the start, top, end and bottom.</summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Android.Graphics.Drawables.Drawable start, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable end, Android.Graphics.Drawables.Drawable bottom)
        {
            CompoundDrawablesRelative[0] = start;
            CompoundDrawablesRelative[1] = top;
            CompoundDrawablesRelative[2] = end;
            CompoundDrawablesRelative[3] = bottom;
        }
    }

    /// <summary>
    /// An editable text box.
    /// </summary>
    public class EditText : TextView
    {
        /// <summary>An edit text in a context.</summary>
        public EditText(Android.Content.Context context) : base(context)
        {
        }
    }
}

namespace Android.Provider
{
    /// <summary>
    /// The contacts provider's contract (named by a static using only).
    /// </summary>
    public static class ContactsContract
    {
    }

    /// <summary>
    /// System settings screens.
    /// </summary>
    public static class Settings
    {
        /// <summary>Accessibility settings screen.</summary>
        public const string ActionAccessibilitySettings = "android.settings.ACCESSIBILITY_SETTINGS";
        /// <summary>Location settings screen.</summary>
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        /// <summary>
        /// Secure system settings; the values may be set by the host.
        /// </summary>
        public static class Secure
        {
            /// <summary>Key of the device's id for this app.</summary>
            public const string AndroidId = "android_id";

            /// <summary>Key of the list of turned-on accessibility services ("package/class" joined by ':').</summary>
            public const string EnabledAccessibilityServices = "enabled_accessibility_services";

            /// <summary>The values by key; the id is 16 random hex digits made at start.</summary>
            public static Dictionary<string, string> Values { get; } = new Dictionary<string, string>
            {
                [AndroidId] = Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant(),
            };

            /// <summary>A setting, or null.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                return Values.TryGetValue(name, out var value) ? value : null;
            }
        }
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB colour.
    /// </summary>
    public struct Color
    {
        /// <summary>A colour from its channels.</summary>
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        /// <summary>Red.</summary>
        public byte R { get; }
        /// <summary>Green.</summary>
        public byte G { get; }
        /// <summary>Blue.</summary>
        public byte B { get; }
        /// <summary>Alpha.</summary>
        public byte A { get; }
    }

    /// <summary>
    /// How shapes are drawn.
    /// </summary>
    public class Paint : Java.Lang.Object
    {
        /// <summary>The colour.</summary>
        public Color Color { get; set; }

        /// <summary>The style.</summary>
        public Style PaintStyle { get; private set; } = Style.Fill;

        /// <summary>Sets the style.</summary>
        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        /// <summary>Fill or stroke.</summary>
        public enum Style
        {
            /// <summary>Fill.</summary>
            Fill = 0,
            /// <summary>Stroke.</summary>
            Stroke = 1,
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Something that can be drawn.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
    }

    /// <summary>
    /// A drawable of a shape.
    /// </summary>
    public class ShapeDrawable : Drawable
    {
        /// <summary>A drawable of a shape.</summary>
        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        /// <summary>The shape.</summary>
        public Shapes.Shape Shape { get; }

        /// <summary>The paint.</summary>
        public Paint Paint { get; } = new Paint();

        /// <summary>The padding (left, top, right, bottom).</summary>
        public int[] Padding { get; } = new int[4];

        /// <summary>Sets the padding.</summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding[0] = left;
            Padding[1] = top;
            Padding[2] = right;
            Padding[3] = bottom;
        }
    }

    /// <summary>
    /// A drawable from the package's resources.
    /// </summary>
    public class ResourceDrawable : Drawable
    {
        /// <summary>A resource drawable by id.</summary>
        public ResourceDrawable(int id)
        {
            Id = id;
        }

        /// <summary>The resource id.</summary>
        public int Id { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    /// <summary>A shape.</summary>
    public class Shape : Java.Lang.Object
    {
    }

    /// <summary>A rectangle.</summary>
    public class RectShape : Shape
    {
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Context helpers.
    /// </summary>
    public static class ContextCompat
    {
        /// <summary>A drawable resource by id.</summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id)
        {
            return new Android.Graphics.Drawables.ResourceDrawable(id);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Base of activities with the compatibility action bar.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.Core.App
{
    /// <summary>
    /// Notification helpers that work on every API level.
    /// </summary>
    public static class NotificationCompat
    {
        /// <summary>
        /// Builds a notification.
        /// </summary>
        public class Builder : Android.App.Notification.Builder
        {
            /// <summary>A builder for a channel.</summary>
            public Builder(Android.Content.Context context, string channelId) : base(context, channelId)
            {
            }
        }
    }
}
