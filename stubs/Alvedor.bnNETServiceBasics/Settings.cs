// Stand-in for the settings of the service basics library: read from the config section whose
// name Program passes to RegisterBasicAlvedorServiceInternals.
using System;
using System.Collections.Specialized;
using System.Configuration;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    /// <summary>
    /// Name, Anzeigename und Beschreibung des Windows-Service
    /// </summary>
    public interface IWindowsServiceSettings
    {
        string ServiceName { get; }
        string ServiceDisplayName { get; }
        string ServiceDescription { get; }
    }

    /// <summary>
    /// bnWin-Ordner (mit der database.db), Benutzer und ob der Mandant eigene Grunddaten hat
    /// </summary>
    public interface IBasicServiceSettings
    {
        Lazy<string> BnWinPath { get; }
        Lazy<string> BnWinBenutzer { get; }
        bool BnWinEigeneGrunddaten { get; }
    }
}

namespace Alvedor.bnNETServiceBasics.Service.Contracts
{
    /// <summary>
    /// Ob die Mandantenwahl aus bnWin verboten ist, der Service also jeden Mandanten selbst nennt
    /// </summary>
    public class BnWinMandantConfiguration
    {
        public BnWinMandantConfiguration(bool vorbidden)
        {
            Vorbidden = vorbidden;
        }

        public bool Vorbidden { get; }
    }
}

namespace Alvedor.bnNETServiceBasics.Settings
{
    internal class ServiceBasicsSettings : IWindowsServiceSettings, IBasicServiceSettings
    {
        public ServiceBasicsSettings(string sectionName)
        {
            var section = (NameValueCollection)ConfigurationManager.GetSection(sectionName);
            ServiceName = section["ServiceName"];
            ServiceDisplayName = section["ServiceDisplayName"];
            ServiceDescription = section["ServiceDescription"];
            BnWinPath = new Lazy<string>(() => section["BnWinPath"]);
            BnWinBenutzer = new Lazy<string>(() => section["BnWinBenutzer"]);
            BnWinEigeneGrunddaten = Convert.ToBoolean(section["BnWinEigeneGrunddaten"]);
        }

        public string ServiceName { get; }
        public string ServiceDisplayName { get; }
        public string ServiceDescription { get; }
        public Lazy<string> BnWinPath { get; }
        public Lazy<string> BnWinBenutzer { get; }
        public bool BnWinEigeneGrunddaten { get; }
    }
}
