// Stands in for Unity's Java bridge on Android (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable).
// There is no Java VM here: each Java class name is routed to a C# class in this folder that stands in
// for that Java class, and a call runs the C# method of the same name (static or on the instance).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Android;

namespace UnityEngine
{
	/// <summary>Java's Runnable, as Unity passes it to Java (e.g. to runOnUiThread).</summary>
	public delegate void AndroidJavaRunnable();

	/// <summary>A Java object: here a C# stand-in object (or a class, for static calls).</summary>
	public class AndroidJavaObject : IDisposable
	{
		internal Type javaClass;
		internal object instance;

		internal AndroidJavaObject(Type javaClass, object instance)
		{
			this.javaClass = javaClass;
			this.instance = instance;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, false, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(methodName, false, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(methodName, true, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(methodName, true, args));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			FieldInfo field = javaClass.GetField(fieldName, BindingFlags.Static | BindingFlags.NonPublic);
			if (field != null) return Convert<FieldType>(field.GetValue(null));
			throw new Exception("java.lang.NoSuchFieldError: no static field " + fieldName + " in " + JavaClasses.NameOf(javaClass));
		}

		public void Dispose()
		{
		}

		private object Invoke(string methodName, bool isStatic, object[] args)
		{
			BindingFlags flags = BindingFlags.NonPublic | (isStatic ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
			MethodInfo method = javaClass.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			if (method == null)
				throw new Exception("java.lang.NoSuchMethodError: no " + (isStatic ? "static " : "") + "method " + methodName + " with " + args.Length + " arguments in " + JavaClasses.NameOf(javaClass));
			// A Java object passed back to Java arrives as itself.
			object[] javaArgs = args.Select(a => a is AndroidJavaObject o ? (o.instance ?? o.javaClass) : a).ToArray();
			try
			{
				return method.Invoke(isStatic ? null : instance, javaArgs);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		private static T Convert<T>(object value)
		{
			if (value == null) return default(T);
			if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(value.GetType(), value);
			return (T)value;
		}
	}

	/// <summary>A Java class by its full name, for static calls and fields.</summary>
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(JavaClasses.Find(className), null)
		{
		}
	}
}

namespace UnityEngine.Android
{
	/// <summary>The Java classes this phone has: their names and the C# classes that stand in for them.</summary>
	internal static class JavaClasses
	{
		private static readonly Dictionary<string, Type> byName = new Dictionary<string, Type>
		{
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayer) },
			{ "com.dradanor.nativemedia.NativeDialogs", typeof(NativeDialogs) },
			{ "com.dradanor.nativemedia.NativeAudioPlayer", typeof(NativeAudioPlayer) },
			{ "com.dradanor.nativemedia.NativeAudioRecorder", typeof(NativeAudioRecorder) },
			{ "com.dradanor.nativemedia.NativePermissions", typeof(NativePermissions) },
		};

		internal static Type Find(string className)
		{
			Type type;
			if (className == null || !byName.TryGetValue(className, out type))
				throw new Exception("java.lang.ClassNotFoundException: " + className);
			return type;
		}

		internal static string NameOf(Type type)
		{
			return byName.FirstOrDefault(p => p.Value == type).Key ?? type.Name;
		}
	}

	/// <summary>What the maker's plugin classes share: Init(activity), the getInstance() singleton,
	/// setContext (nothing here needs the context) and ShowDebug (their Java logging, here Debug.Log).</summary>
	internal class JavaPlugin<T> where T : new()
	{
		private static T instance;
		protected static bool debug;

		internal static void Init(object activity)
		{
		}

		internal static T getInstance()
		{
			if (instance == null) instance = new T();
			return instance;
		}

		internal static void ShowDebug(bool enable)
		{
			debug = enable;
		}

		internal void setContext(object context)
		{
		}
	}
}
