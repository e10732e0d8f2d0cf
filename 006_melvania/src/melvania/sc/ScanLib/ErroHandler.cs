/*
 * Keeps error records in a list in the order they arrive. Each NotifyError overload ends in the
 * five-argument form, which logs a line and appends an ErrorInfo. GetErrorsNumber and
 * FullErrorReport select records by a maximum level and a location mask, and the report formats at
 * most MaxErrorList of them.
 */
using System;
using System.Collections;
using System.Text;

namespace melvania.sc.ScanLib
{
	public struct ErrorInfo
	{
		/// <summary>
		/// Columns: counter left-aligned in 3, level in 8, location in 14 and address in 12 (all
		/// right-aligned), then the message.
		/// </summary>
		private const string fmtLine = "{0,-3}:{1,8},{2,14},{3,12}:{4}";

		public int cnt;
		public ErrorLevel lev;
		public ErrorLocation loc;
		public string msg;
		public string imsg;
		public int addr;

		public ErrorInfo(int _cnt, 
		                 ErrorLevel _lev, ErrorLocation _loc, 
		                 string _msg, string _imsg,int _addr)
		{
			cnt = _cnt;
			lev = _lev;
			loc = _loc;
			msg = _msg;
			imsg = _imsg;
			addr = _addr;
		}

        public string GetErrorLine()
        {
            // An address of zero means no address; addr 0 prints "---", addr 17 prints "17".
            string sAddr = (addr == 0) ? "---" : addr.ToString();
            return string.Format(fmtLine, cnt, lev, loc, sAddr, msg);
        }
	}
	
	
	/// <summary>
	/// Description of ErroHandler.
	/// </summary>
	public class ErrorHandler : IErrorHandlingInteface
	{
		protected ArrayList errList;
		public ErrorLevel ExceptionOnLevel;
		public ErrorLocation ExceptionOnLocation;
		public bool TraceErrors = true;
		public int MaxErrorList = 12;
		
		#region IErrorHandlingInteface implementation

		public ErrorHandler ()
		{
			errList = new System.Collections.ArrayList();
		}
		
		public void Reset()
		{
			errList.Clear();
		}

		public int GetErrorsNumber(ErrorLevel lev, ErrorLocation loc)
		{
            int n = errList.Count;
            int e = 0;

            for (int i = 0; i < n; i++)
            {
                if (FilterError((ErrorInfo)errList[i], lev, loc)) e++;
            }
            return e;
		}
		
		private bool FilterError(ErrorInfo ei,ErrorLevel lev, ErrorLocation loc)
		{
			// A record passes when its level is numerically no greater than lev and its location
			// shares at least one bit with the loc mask; e.g. a mask covering Hardware and
			// ParameterFile accepts records from either.
			return (ei.lev <= lev && (ei.loc & loc)!=0);
		}
		
		public string FullErrorReport(ErrorLevel lev, ErrorLocation loc)
		{
			if (errList == null) return "";
			
			StringBuilder sb = new StringBuilder(errList.Count*100);
			int i,nMax;
			// Only the first MaxErrorList records are looked at, counted before filtering; with 20
			// records and the default 12, records 12 to 19 are never shown even if they match.
			nMax = Math.Min(errList.Count,this.MaxErrorList);
			for (i=0;i<nMax;i++)
			{
				ErrorInfo e = (ErrorInfo)errList[i];
				if (FilterError(e,lev,loc))
				{
					sb.Append(e.GetErrorLine());
					sb.Append("\r\n");
				}
			}
			// The loop leaves i at nMax, so "..." is appended whenever more records exist than
			// were scanned, whether or not the extra ones would have matched.
			if (i<errList.Count)
			{
				sb.Append("...");
			}
			return sb.ToString();
		}
		
		public void NotifyError(string error, Exception e, ErrorLevel lev, ErrorLocation loc, int addr)
		{
            melvania.lib.Gen.Env.log.WriteLine(String.Format("NotifyError:{0} ErrorLevel={1} ErrorLocation={2}", error, lev, loc));
            // The counter is the list count before the add, so records are numbered 0, 1, 2 by
            // position; imsg stays null when no exception is given.
            errList.Add(new ErrorInfo(errList.Count, lev, loc, error, (e == null) ? null : e.Message, addr));
		}
	
		public void NotifyError(string error, Exception e, ErrorLevel lev, ErrorLocation loc)
		{
			NotifyError(error,e,lev,loc,0);
		}

		public void NotifyError(string error , ErrorLevel lev, ErrorLocation loc)
		{
			NotifyError(error,null ,lev,loc,0);
		}

		#endregion
	}
}
