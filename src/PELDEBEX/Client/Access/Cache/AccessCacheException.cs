using System;

namespace PELDEBEX.Client.Access.Cache
{
	/// <summary>
	/// Exception originating from Access Cache component.
	/// </summary>
	[Serializable()]
	public class AccessCacheException : ApplicationException
	{
		private AccessCacheExceptionType m_type;
		private string m_message;

	    /// <summary>
		/// The AccessCache error that this exception represents.
		/// </summary>
		public AccessCacheExceptionType ExceptionType
		{
			get
			{
				return m_type;
			}
		}

		/// <summary>
		/// Null unless the type-and-message constructor was used; the other constructors leave it
		/// unset even though the base Message still has the default text.
		/// </summary>
		public string ExceptionMessage
		{
			get
			{
				return m_message;
			}
		}

        /// <summary>
        /// Without a type argument the category is Unknown.
        /// </summary>
        public AccessCacheException() : base()
        {
            m_type = AccessCacheExceptionType.Unknown;
        }

        public AccessCacheException(AccessCacheExceptionType type) : base()
		{
			m_type = type;
		}

		public AccessCacheException(AccessCacheExceptionType type, string message) : base(message)
		{
			m_type = type;
			m_message = message;
		}
	}
}
