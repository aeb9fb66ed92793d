// Stand-in for the maker's data, reflection and threading libraries: objects are created by type name
// from the loaded assemblies or by assembly-qualified name from the program's folder.
using System;
using System.Collections.Generic;
using System.Reflection;
using DRAVEVIO.Robotics.Paint.Reflection;

namespace DRAVEVIO.Robotics.Paint.Reflection
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    public class AssemblyManager
    {
        /// <summary>
        /// A new object each call; null when the type is not found.
        /// </summary>
        public object CreateInstance(string type)
        {
            return CreateInstanceWithParameters(type, null);
        }

        public object CreateInstanceWithParameters(string type, object[] parameters)
        {
            Type t = null;
            try
            {
                t = Type.GetType(type, false);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            foreach (Assembly o in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (t != null)
                {
                    break;
                }
                t = o.GetType(type, false);
            }
            if (t == null)
            {
                Log.Msg(Log.Severity.Error, "AssemblyManager::CreateInstance(): type '" + type + "' not found");
                return null;
            }
            return Activator.CreateInstance(t, parameters);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Data
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    /// <summary>
    /// Hands out one shared object per type name, created on first request, and disposes them.
    /// </summary>
    public class DataManager : IDisposable
    {
        private readonly AssemblyManager m_AssemblyManager = new AssemblyManager();
        private readonly Dictionary<string, object> m_Objects = new Dictionary<string, object>();

        public object GetObject(string type)
        {
            lock (m_Objects)
            {
                object o;
                if (!m_Objects.TryGetValue(type, out o))
                {
                    o = m_AssemblyManager.CreateInstance(type);
                    if (o != null)
                    {
                        m_Objects.Add(type, o);
                    }
                }
                return o;
            }
        }

        public object GetObject(string type, string assembly)
        {
            return GetObject(type + ", " + assembly);
        }

        public T GetObject<T>(string type)
        {
            object o = GetObject(type);
            return o is T ? (T)o : default(T);
        }

        public T GetObject<T>(string type, string assembly)
        {
            return GetObject<T>(type + ", " + assembly);
        }

        public void Dispose()
        {
            lock (m_Objects)
            {
                foreach (object o in m_Objects.Values)
                {
                    try
                    {
                        IDisposable disposable = o as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
                m_Objects.Clear();
            }
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Threading
{
    /// <summary>
    /// Stand-in for the framework's worker thread. The shell only starts, stops and cancels it and
    /// queues no jobs of its own, so this keeps the state and runs no thread.
    /// </summary>
    public class WorkerThread : IDisposable
    {
        public bool EventOnDifferentThread { get; set; }

        public bool DoJob { get; set; }

        public void Start()
        {
            DoJob = true;
        }

        public void Stop()
        {
            DoJob = false;
        }

        /// <summary>
        /// Drops queued jobs; the shell queues none.
        /// </summary>
        public void CancelAll()
        {
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
