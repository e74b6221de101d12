// Stand-in for the desktop program's media library (not in this repo): a reusable query with two parameters.

namespace Nero.Framework.MediaLibrary
{
    using System;

    /// <summary>
    /// A query on a context with two parameters.
    /// </summary>
    /// <typeparam name="TContext">The context type.</typeparam>
    /// <typeparam name="T1">The type of the first parameter.</typeparam>
    /// <typeparam name="T2">The type of the second parameter.</typeparam>
    /// <typeparam name="TResult">The result type.</typeparam>
    public class QueryAdapter2<TContext, T1, T2, TResult>
    {
        #region Fields

        private readonly Func<TContext, T1, T2, TResult> query;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryAdapter2{TContext, T1, T2, TResult}"/> class.
        /// </summary>
        public QueryAdapter2(Func<TContext, T1, T2, TResult> query)
        {
            this.query = query;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs the query on the context.
        /// </summary>
        public TResult Invoke(TContext context, T1 arg1, T2 arg2)
        {
            return query(context, arg1, arg2);
        }

        #endregion Methods
    }
}
