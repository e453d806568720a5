// Stand-in for Prime31's P31Error: the error that a failed plug-in call reports.

namespace Prime31
{
	public class P31Error
	{
		public string message;
		public string domain;
		public int code;

		public P31Error(string message, string domain, int code)
		{
			this.message = message;
			this.domain = domain;
			this.code = code;
		}

		public override string ToString()
		{
			return string.Format("[P31Error] {0} (domain: {1}, code: {2})", message, domain, code);
		}
	}
}
