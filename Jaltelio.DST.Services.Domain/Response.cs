/*
 * Mutable progress report holding a completion flag, current and total amounts, and an error
 * message, all settable by callers.
 */
namespace Jaltelio.DST.Services.Domain
{
	using Jaltelio.DST.Framework;
	using Jaltelio.DST.Framework.Services;
	using Jaltelio.DST.Services.Domain;
	
	public class Response : IResponse
	{
		public bool Finished { get; set; }
		public float Current { get; set; }
		public float Total { get; set; }
		public string Error { get; set; }
	}
}
