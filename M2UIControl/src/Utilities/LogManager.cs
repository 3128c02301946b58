/*
 * Wraps the logger obtained through the common service locator and prefixes each message with the
 * instance hash code, the fixed tag M2UIControl, the class name given at construction, the calling
 * method and an optional owner id. The service locator must be configured before any instance is
 * built.
 */
using Puzzle.Interfaces.Infrastructure;
using CommonServiceLocator;
using System.Runtime.CompilerServices;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// Log manager
    /// </summary>
    internal class LogManager
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogManager" /> class.
        /// Initialize Log Manager
        /// </summary>
        /// <param name="strName">The Name of Class</param>
        /// <param name="sOwnerId">The Owner Id</param>
        public LogManager(string strName, string sOwnerId = "")
        {
            m_strName = strName;
            // Object.GetHashCode of this LogManager, so lines from different instances can be told
            // apart.
            m_iHashCode = GetHashCode();
            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            }
            m_sOwnerId = sOwnerId;
        }
        #endregion Constructors

        #region Public-Methods

        /// <summary>
        /// 寫log
        /// </summary>
        /// <param name="strMsg">要寫進log內容的錯誤訊息</param>
        /// <param name="bIsException">是否為例外</param>
        /// <param name="methodName">呼叫函式名稱，不要 set，讓編譯器自己填寫</param>
        public void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string methodName = "")
        {
            // With name "YAxisLabelProvider", caller FormatLabel and message "x" this gives
            // "[hash][M2UIControl][YAxisLabelProvider]FormatLabel() x"; a non-empty owner id is
            // prepended in brackets.
            string strLog = string.Format("[{0}][M2UIControl][{1}]{2}() {3}", m_iHashCode, m_strName, methodName, strMsg);
            if (!string.IsNullOrEmpty(m_sOwnerId))
            {
                strLog = "[" + m_sOwnerId + "]" + strLog;
            }

            // Exceptions go to Fatal and everything else to Info.
            if (bIsException)
            {
                m_objCommonLogs.Fatal(strLog);
            }
            else
            {
                m_objCommonLogs.Info(strLog);
            }
        }
        #endregion Public-Methods
        #region Fields

        readonly private ICommonLogs m_objCommonLogs;

        readonly private string m_strName;

        readonly private int m_iHashCode;

        readonly private string m_sOwnerId;

        #endregion Fields
    }
}
