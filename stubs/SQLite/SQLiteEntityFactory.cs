// Stand-in for the full .NET Framework build of System.Data.SQLite's provider factory, which also serves Entity
// Framework 4 (System.Data.Objects): the served netstandard SQLiteFactory does not. Registered in the program's
// config for invariant "System.Data.SQLite" (DbProviderFactories); it hands connections to SQLiteFactory and the
// EF provider services to System.Data.SQLite.Linq, and serves the EF schema files that Mono's System.Data.Entity
// lacks from the EntityFramework package's assembly.
namespace Stubs.SQLite
{
    using System;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Reflection;

    /// <summary>
    /// ADO.NET provider factory for SQLite that Entity Framework 4 can use.
    /// </summary>
    public sealed class SQLiteEntityFactory : DbProviderFactory, IServiceProvider
    {
        #region Fields

        /// <summary>
        /// The instance that DbProviderFactories hands out.
        /// </summary>
        public static readonly SQLiteEntityFactory Instance = new SQLiteEntityFactory();

        #endregion

        #region Constructors

        /// <summary>
        /// Runs when DbProviderFactories first reads <see cref="Instance"/>, before Entity Framework reads any
        /// metadata: from then on the EF schema files are found.
        /// </summary>
        static SQLiteEntityFactory()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
        }

        #endregion

        #region DbProviderFactory

        /// <summary>
        /// Creates a SQLite connection.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return SQLiteFactory.Instance.CreateConnection();
        }

        #endregion

        #region IServiceProvider

        /// <summary>
        /// Answers <see cref="DbProviderServices"/> with the EF provider services of System.Data.SQLite.Linq.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return ((IServiceProvider)System.Data.SQLite.Linq.SQLiteProviderFactory.Instance).GetService(serviceType);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Points a request for a missing EF schema file (System.Data.Resources.*) at the EntityFramework assembly,
        /// which carries the same files under the same names.
        /// </summary>
        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("System.Data.Resources.", StringComparison.Ordinal))
            {
                return null;
            }

            return Assembly.Load("EntityFramework, Version=6.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        }

        #endregion
    }
}
