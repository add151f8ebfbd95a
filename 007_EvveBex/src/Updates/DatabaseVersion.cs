namespace EvveBex.Updates
{
	/// <summary>
	/// The database a backup or database file holds, told by its name or extension: Current is
	/// OM2020a.db / .om7backup, V2017 OM2017a.db / .om6backup, V2016 OM2016a.db / .om5backup,
	/// V2015 OM2015a.db / .om4backup (no longer restored). Latest is the restore's name for
	/// Current.
	/// </summary>
	public enum DatabaseVersion
	{
		Unknown,
		Current,
		V2017,
		V2016,
		V2015,
		Latest = Current
	}
}
