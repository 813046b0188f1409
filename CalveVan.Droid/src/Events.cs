/*
 * Defines the event argument types and matching delegates that report the outcome of login, client
 * preference and server application requests, plus data-free notices for install, uninstall and
 * upgrade. Each result type has two constructors, one for a successful reply carrying data and one
 * for a failure carrying the exception. Which constructor was used decides the success flag, and
 * the fields of the other path stay null.
 */
using System;
using System.Collections.Generic;
using CalveVan.Droid.DB;
namespace CalveVan.Droid
{

	/// <summary>
	/// Carries no data; raising it only signals that installation finished.
	/// </summary>
	public class InstallationCompleteArgs : EventArgs
	{
		public InstallationCompleteArgs ()
		{
		}
	}

	public class UnInstallCompleteArgs : EventArgs
	{
		public UnInstallCompleteArgs ()
		{
		}
	}

	public class UpgradeCompleteArgs : EventArgs
	{
		public UpgradeCompleteArgs ()
		{
		}
	}

    /// <summary>
    /// Read through the Get methods; the fields themselves are private.
    /// </summary>
    public class LoginCompleteArgs : EventArgs
    {
        bool Success;
        ClientInfo Client;
        Exception ServerException;

        /// <summary>
        /// Success comes from the caller, so a reply can report false while GetServerException
        /// still returns null.
        /// </summary>
        public LoginCompleteArgs(bool _success, ClientInfo _client)
        {
            Success = _success;
            Client = _client;
        }

        /// <summary>
        /// Failure path: the flag is false, GetClient returns null and the exception is kept for
        /// GetServerException.
        /// </summary>
        public LoginCompleteArgs(Exception ex)
        {
            Success = false;
            Client = null;

            ServerException = ex;
        }

        public Exception GetServerException()
        {
            return ServerException;
        }

        public ClientInfo GetClient()
        {
            return Client;
        }
        
        public bool GetStatus()
        {
            return Success;
        }
    }

    public class GetClientPreferencesCompleteArgs : EventArgs
    {
        private bool _success;
        private System.Collections.Generic.List<ClientPreferenceInfo> _preferences;
        private Exception _ex;

        /// <summary>
        /// Failure path: Preferences stays null, so check Success before reading the list.
        /// </summary>
        public GetClientPreferencesCompleteArgs(Exception _p_ex)
        {
            _ex = _p_ex;
            _success = false;
        }

        /// <summary>
        /// Success is set to true even when the list is empty or null.
        /// </summary>
        public GetClientPreferencesCompleteArgs(System.Collections.Generic.List<ClientPreferenceInfo> _p_preferences)
        {
            _preferences = _p_preferences;
            _success = true;
        }

        public System.Collections.Generic.List<ClientPreferenceInfo> Preferences
        {
            get
            {
                return _preferences;
            }
            set
            {
                _preferences = value;
            }
        }

        /// <summary>
        /// The setter lets a handler overwrite the flag chosen by the constructor.
        /// </summary>
        public bool Success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
            }
        }
    }

	public class GetServerApplicationsCompleteArgs : EventArgs
	{
		bool Success;
		List<ServerApplicationInfo> ApplicationsList;
		Exception ex;

		public GetServerApplicationsCompleteArgs(List<ServerApplicationInfo> _p_apps)
		{
			ApplicationsList = _p_apps;
			Success = true;
		}

		/// <summary>
		/// Failure path: GetApplicationList returns null and Except returns this exception.
		/// </summary>
		public GetServerApplicationsCompleteArgs(Exception _p_ex)
		{
			ex = _p_ex;
			Success = false;
		}

		public Exception Except()
		{
			return ex;
		}

		public List<ServerApplicationInfo> GetApplicationList()
		{
			return ApplicationsList;
		}
        
		public bool GetStatus()
		{
			return Success;
		}
    }
}

namespace CalveVan.Droid
{
    /// <summary>
    /// Each delegate pairs the sender with its argument type.
    /// </summary>
    public delegate void LoginCompleteEvent(object source, LoginCompleteArgs e);
    public delegate void GetServerApplicationsCompleteEvent(object source, GetServerApplicationsCompleteArgs e);
    public delegate void InstallationCompleteEvent(object source, InstallationCompleteArgs e);
    public delegate void UnInstallCompleteEvent(object source, UnInstallCompleteArgs e);
    public delegate void UpgradeCompleteEvent(object source, UpgradeCompleteArgs e);
    public delegate void GetClientPreferencesCompleteEvent(object source, GetClientPreferencesCompleteArgs e);
}
