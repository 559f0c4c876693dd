// Stand-in for the assembly wrappers of the service basics library, which call a connector DLL
// loaded at run time, and for the bnWin login of the product's host program.
using System;
using System.IO;
using System.Reflection;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using ALVEDOR.Logging;

namespace Alvedor.bnNETServiceBasics.Wrapper.BaseClasses
{
    /// <summary>
    /// Laedt die genannte Assembly-Datei aus dem Programmordner
    /// </summary>
    public abstract class AlvedorAssemblyWrapper
    {
        protected AlvedorAssemblyWrapper(ILogger logger, IBasicServiceSettings basicServiceSettings, string assemblyFileName)
        {
            Logger = logger;
            Assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, assemblyFileName));
        }

        protected ILogger Logger { get; }

        internal Assembly Assembly { get; }
    }
}

namespace Alvedor.bnNETServiceBasics.Wrapper
{
    /// <summary>
    /// Eine Instanz des genannten Typs aus der Assembly des Wrappers
    /// </summary>
    public class AlvedorClassWrapper
    {
        private readonly object _instance;

        public AlvedorClassWrapper(ILogger logger, IBasicServiceSettings basicServiceSettings, AlvedorAssemblyWrapper assemblyWrapper, string typeName)
        {
            _instance = Activator.CreateInstance(assemblyWrapper.Assembly.GetType(typeName, true));
        }

        /// <summary>
        /// Ruft die Methode nach Name und Argumenten auf; ihre eigene Exception geht unverpackt durch
        /// </summary>
        public void CallVoidMethod(string methodName, params object[] args)
            => _instance.GetType().InvokeMember(methodName,
                BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions,
                null, _instance, args);
    }

    /// <summary>
    /// Stand-in: the login belongs to the product's host program (bnWin), which can't be had; the reset is only logged.
    /// </summary>
    public class BasisWrapper
    {
        private readonly ILogger _logger;

        public BasisWrapper(ILogger logger)
        {
            _logger = logger;
        }

        public void ResetLoginInfo() => _logger.LogDebug("bnWin-Login zurueckgesetzt");
    }
}
