/// <summary>
/// Groups eight arrays of small nested record types, one per kind of downloadable content, and each
/// array stays null until assigned.
/// </summary>
public class Downloads
{
	public AvatarFiles[] avatars;
	/// <summary>
	/// Unlike the single-field entries, avatar entries also carry version, type name and parts file
	/// strings.
	/// </summary>
	public class AvatarFiles
	{
		public string file_name,
		version,
		type_name,
		parts_file;
	}

	public GachaFiles[] gachas;
	public class GachaFiles
	{
		public string file_name;
	}

	public StampFiles[] stamps;
	public class StampFiles
	{
		public string file_name;
	}

	public ProfileFiles[] profiles;
	public class ProfileFiles
	{
		public string file_name;
	}

	public BgmFiles[] bgms;
	public class BgmFiles
	{
		public string file_name;
	}

	public VoiceFiles[] voices;
	public class VoiceFiles
	{
		public string file_name;
	}

	/// <summary>
	/// Holds event master ids rather than file names.
	/// </summary>
	public EventMasterIds[] event_master_ids;
	public class EventMasterIds
	{
		public string event_master_id;
	}

	public OpenEventDatas[] open_event_datas;
	/// <summary>
	/// Like avatar entries, each pairs a file name with a version string.
	/// </summary>
	public class OpenEventDatas
	{
		public string file_name,
		version;
	}
}
