/*
 * Small shared helpers: a lock-free flag, thread-pool and thread starters, prefixed trace writers,
 * string and rounding conversions, and a deep cloner based on binary serialization that the
 * settings marshaller uses. StaticStartJoin runs work on the pool but blocks the caller until it
 * ends, then rethrows any failure on the calling thread. Cloning goes through MemoryStreamHelper,
 * so only serializable object graphs can be cloned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

namespace Sigma.Model.Utilities
{
	public delegate void DelegateVoidReturnVoidParam();

	public class InterLocker
	{
		private int mLocked;

		public bool CheckLockAndSetIfFree()
		{
			// CompareExchange returns the previous value, so only the caller that moves the flag
			// from 0 to 1 gets true. Every other caller gets false until ReleaseLock runs.
			return Interlocked.CompareExchange(ref mLocked, 1, 0) == 0;
		}

		public void ReleaseLock()
		{
			Interlocked.Exchange(ref mLocked, 0);
		}
	}

	public static class ThreadPoolHelper
	{
		public static void StaticStart(DelegateVoidReturnVoidParam d)
		{
			// Returns at once; the caller is not told when d finishes.
			ThreadPool.QueueUserWorkItem(o => d());
		}

		public static void StaticStartJoin(DelegateVoidReturnVoidParam d)
		{
			Exception error = null;
			using (var done = new ManualResetEvent(false))
			{
				ThreadPool.QueueUserWorkItem(o =>
				{
					try
					{
						d();
					}
					catch (Exception e)
					{
						// The exception is kept so it can be rethrown on the waiting thread.
						error = e;
					}
					// Set after the catch, so the wait ends whether or not d threw.
					done.Set();
				});
				done.WaitOne();
			}
			if (error != null)
			{
				// Callers receive a TargetInvocationException whose InnerException is the original
				// failure.
				throw new System.Reflection.TargetInvocationException(error);
			}
		}
	}

	public static class ThreadHelper
	{
		public static Thread CreateThread(DelegateVoidReturnVoidParam d, bool isBackground)
		{
			return new Thread(() => d()) { IsBackground = isBackground };
		}
	}

	public class TraceWriter
	{
		private string mPrefix;

		public TraceWriter(string prefix)
		{
			mPrefix = prefix;
		}

		public void LogTime(string text)
		{
			Trace.WriteLine(mPrefix + DateTime.Now.ToString("HH:mm:ss.fff ") + text);
		}

		public void WriteLine(string text)
		{
			Trace.WriteLine(mPrefix + text);
		}
	}

	public static class TimePerfLoggerFactory
	{
		public static readonly TraceWriter DefaultPerformanceLogger = new TraceWriter("perf ");
	}

	public static class DebuggerFactory
	{
		public static readonly TraceWriter DefaultDebugger = new TraceWriter("debug ");
	}

	public static class StringHelper
	{
		public static string SafeTrimmer(string s)
		{
			return (s == null) ? string.Empty : s.Trim();
		}

		public static void SendStringToByteArray(byte[] dest, string s)
		{
			// Zeroes the buffer, then copies the trimmed ASCII text and cuts it to fit. A 4-byte
			// buffer given "  hello " holds "hell", and "ab" leaves the last two bytes zero.
			Array.Clear(dest, 0, dest.Length);
			var b = Encoding.ASCII.GetBytes(SafeTrimmer(s));
			Array.Copy(b, dest, Math.Min(b.Length, dest.Length));
		}
	}

	public static class GCHelper
	{
		public static void GCCollect()
		{
			GC.Collect();
		}
	}

	public static class ConversionUtility
	{
		public static int RoundFloatToInt(float value, int factor)
		{
			// Math.Round rounds halves to even, so 0.125 × 100 = 12.5 gives 12.
			return (int)Math.Round(value * factor);
		}

		public static int RoundDecimalToInt(decimal value, int factor)
		{
			return (int)Math.Round(value * factor);
		}
	}

	public static class MemoryStreamHelper
	{
		public static byte[] GetArrayByteFromObject(object o)
		{
			using (var m = new MemoryStream())
			{
				new BinaryFormatter().Serialize(m, o);
				return m.ToArray();
			}
		}

		public static T GetObjectFromArrayByte<T>(byte[] data)
		{
			using (var m = new MemoryStream(data))
			{
				return (T)new BinaryFormatter().Deserialize(m);
			}
		}
	}

	public interface IDeepClone
	{
		T DeepClone<T>(T obj);
	}

	public static class IDeepClonerFactory
	{
		private class BinaryDeepCloner : IDeepClone
		{
			public T DeepClone<T>(T obj)
			{
				// Null passes straight through. Anything else is serialized and read back, which
				// gives a separate copy of the whole graph.
				return (obj == null) ? obj : MemoryStreamHelper.GetObjectFromArrayByte<T>(MemoryStreamHelper.GetArrayByteFromObject(obj));
			}
		}

		private static readonly IDeepClone mCloner = new BinaryDeepCloner();

		public static IDeepClone GetDefaultDeepCloner()
		{
			return mCloner;
		}
	}
}
