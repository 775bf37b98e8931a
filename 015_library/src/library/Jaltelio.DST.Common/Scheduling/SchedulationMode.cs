namespace Jaltelio.DST.Scheduling
{
	public enum SchedulationMode
	{
		Once,
		Repeated
	}
}
