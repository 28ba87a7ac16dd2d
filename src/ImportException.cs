/*
 * Both constructors only pass their arguments on to ApplicationException, adding no state or
 * behavior of their own.
 */
using System;

namespace DalleRex.Import
{
    /// <summary>
    /// データ取込処理のエラー
    /// </summary>
    public class ImportException : ApplicationException
    {
        #region コンストラクタ

        public ImportException(string astrMessage) : base(astrMessage)
        {
            // 処理なし
        }

        /// <summary>
        /// This overload keeps the underlying failure available to callers as InnerException.
        /// </summary>
        public ImportException(string astrMessage, Exception ainnerException) : base(astrMessage, ainnerException)
        {
            // 処理なし
        }
        #endregion
    }
}
