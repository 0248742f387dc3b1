/*
 * Declares an enum with three values placing a time as past, today or future.
 */
namespace SwatMobile
{
	public enum TimeSituation {
		Past, Today, Future,
    }
}
