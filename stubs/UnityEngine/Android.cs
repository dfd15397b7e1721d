// Stand-in for UnityEngine.AndroidJavaObject / AndroidJavaClass: there is no Java bridge here. The
// stand-in is a device with a vibrator: the vibration plugin object answers isSupported with true and
// reports each vibrate(style) as "[vibrate] <style>"; every other construction or call reports itself
// as "[java] …" and returns the default value of its return type.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        const string VibrationPlugin = "com.pluszle.game.vibration.Vibration";
        readonly string theClassName;

        public AndroidJavaObject(string className, params object[] args) : this(className, "new " + className + Arguments(args)) { }

        private protected AndroidJavaObject(string className, string report)
        {
            theClassName = className;
            Engine.Report("java", report);
        }

        public void Call(string methodName, params object[] args)
        {
            if (theClassName == VibrationPlugin && methodName == "vibrate")
                Engine.Report("vibrate", string.Join(" ", args));
            else
                Engine.Report("java", theClassName + "." + methodName + Arguments(args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (theClassName == VibrationPlugin && methodName == "isSupported") return (T)(object)true;
            Engine.Report("java", theClassName + "." + methodName + Arguments(args));
            return default;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Engine.Report("java", theClassName + "." + methodName + Arguments(args));
            return default;
        }

        public T GetStatic<T>(string fieldName)
        {
            Engine.Report("java", theClassName + "." + fieldName);
            return default;
        }

        public void Dispose() { }

        static string Arguments(object[] args) => "(" + string.Join(", ", args.Select(a => a ?? "null")) + ")";
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, "class " + className) { }
    }
}
