/*
 * Exception that carries an assembly code and a specific error code, read back through
 * AssemblyCode and ErrorCode. Only the two-code constructor fills myMsg, so Message returns that
 * formatted text for it and the base message for every other constructor.
 */
using System;

namespace CalsaVia.Common
{
	public class CalsaViaException : Exception
	{
		// assemblyCode identifies our module
		public CalsaViaException(string assemblyCode, string errorCode)
		{
			if (this.TargetSite != null)
			{
				myMsg = String.Format("{0}::{1} exception Err-{2}-{3}", this.TargetSite.DeclaringType.Name, this.TargetSite.Name, assemblyCode, errorCode);
			}
			else
			{
				// Example: codes DB and 12 give exception Err-DB-12.
				myMsg = String.Format("exception Err-{0}-{1}", assemblyCode, errorCode);
			}
			assemblyErrorCode = assemblyCode;
			specificErrorCode = errorCode;
		}
		/// <summary>
		/// Stores the codes under the fixed base message Layer 3 Exception and keeps ex as
		/// InnerException; ex must be non-null and have a TargetSite, since its declaring type is
		/// read.
		/// </summary>
		public CalsaViaException(string assemblyCode, string errorCode, Exception ex) : base("Layer 3 Exception", ex)
		{
			string s;
			s = String.Format("{0}::{1} exception Err-{2}-{3}", InnerException.TargetSite.DeclaringType.Name, InnerException.TargetSite.Name, assemblyCode, errorCode);
			assemblyErrorCode = assemblyCode;
			specificErrorCode = errorCode;
		}
		public CalsaViaException(Exception ex) : base("Layer 3 Exception", ex)
		{
			string s;
			s = String.Format("{0}::{1} {2}", InnerException.TargetSite.DeclaringType.Name, InnerException.TargetSite.Name, ex.Message);
		}
		public CalsaViaException(string msg) : base(msg)
		{
			if (InnerException != null)
			{
				string s;
				s = String.Format("{0}::{1} {2}", InnerException.TargetSite.DeclaringType.Name, InnerException.TargetSite.Name, msg);
			}
		}
		public override string Message
		{
			get { return myMsg != null ? myMsg : base.Message; }
		}

		public string AssemblyCode
		{
			get { return assemblyErrorCode; } 
		}

		public string ErrorCode
		{
			get { return specificErrorCode; }
		}
		private	string assemblyErrorCode;
		private string specificErrorCode;
		private string myMsg;
	}
}
