// Stand-in for the client library of the online contacts service and its sign-in service (not served, not rebuilt):
// request settings, credentials, the sign-in service, feeds and the request error. Sign-in checks the user and
// password configured in the account file on this machine (see GoogleAccount) and refuses others with a WebException,
// as a failed web request; no network is used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Google.GData.Client
{
    /// <summary>
    /// The settings of a request: the application name, the credentials and the paging settings.
    /// </summary>
    public class RequestSettings
    {
        #region Constructors

        /// <summary>
        /// Creates the settings.
        /// </summary>
        /// <param name="applicationName">The name of the calling application.</param>
        /// <param name="user">The user name.</param>
        /// <param name="password">The password.</param>
        public RequestSettings(string applicationName, string user, string password)
        {
            ApplicationName = applicationName;
            Credentials = new GDataCredentials(user, password);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the calling application.
        /// </summary>
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        public GDataCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets or sets whether feeds are read page after page.
        /// </summary>
        public bool AutoPaging { get; set; }

        /// <summary>
        /// Gets or sets the most entries a feed gives.
        /// </summary>
        public int Maximum { get; set; }

        /// <summary>
        /// Gets or sets the entries a page holds.
        /// </summary>
        public int PageSize { get; set; }

        #endregion
    }

    /// <summary>
    /// A user name and password.
    /// </summary>
    public class GDataCredentials
    {
        #region Constructors

        /// <summary>
        /// Creates the credentials.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password.</param>
        public GDataCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        internal string Password { get; private set; }

        #endregion
    }

    /// <summary>
    /// The sign-in service of a request.
    /// </summary>
    public class Service
    {
        #region Fields

        private readonly RequestSettings settings;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the service for the given settings.
        /// </summary>
        /// <param name="settings">The settings whose credentials sign in.</param>
        internal Service(RequestSettings settings)
        {
            this.settings = settings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Signs in with the settings' credentials.
        /// </summary>
        /// <returns>A new session token.</returns>
        /// <exception cref="WebException">The user or password is not the configured one (the sign-in service
        /// answers 403), or no account file is set.</exception>
        public string QueryClientLoginToken()
        {
            try
            {
                Google.Contacts.GoogleAccount.Open(settings);
            }
            catch (GDataRequestException ex)
            {
                // The sign-in service refuses at the transport level, as a failed web request.
                throw new WebException(ex.Message + " " + ex.ResponseString, ex, WebExceptionStatus.ProtocolError, null);
            }

            return Guid.NewGuid().ToString("N");
        }

        #endregion
    }

    /// <summary>
    /// The entries a request gave.
    /// </summary>
    /// <typeparam name="T">The entry type.</typeparam>
    public class Feed<T>
    {
        #region Constructors

        /// <summary>
        /// Creates the feed.
        /// </summary>
        /// <param name="entries">The entries.</param>
        internal Feed(IEnumerable<T> entries)
        {
            Entries = entries.ToList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the entries.
        /// </summary>
        public IEnumerable<T> Entries { get; private set; }

        #endregion
    }

    /// <summary>
    /// Raised when a request fails.
    /// </summary>
    [Serializable]
    public class GDataRequestException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="responseString">The service's answer (status).</param>
        public GDataRequestException(string message, string responseString)
            : base(message)
        {
            ResponseString = responseString;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the service's answer (status).
        /// </summary>
        public string ResponseString { get; private set; }

        #endregion
    }
}
