using System.Collections;

/// <summary>
/// What a host program calls on SessionHost.
/// </summary>
public interface ISessionHost
{
	void Close();

	void Open();

	ArrayList GetTrackedObjects();

	int GetPrimaryCount();

	int GetSecondaryCount();

	void SetOptionValue(int value);

	int GetStatus();

	int QueryByIndex(int index);

	SettingsBlock GetSettings();

	void ApplySettings(SettingsBlock settings);

	int Query(string name, ArrayList results);

	void SetLevel(int level);
}

/// <summary>
/// What a host program calls on the proxy of one native object.
/// </summary>
public interface IObjectProxy
{
	ObjectOwner GetOwner();

	ObjectSnapshot Snapshot();

	int GetKind();

	int GetDefaultFlags();

	int GetCount();

	int GetIndex();

	void SetIndexValue(int value);

	void SetFlag(int value);

	ManagedContext GetTarget();

	void SetTarget(ManagedContext context);

	void Begin();

	void Flush();

	void Reset();

	void SetMode(int mode);

	void SetRange(int start, int end);

	ulong GetSize();

	void SetNames(string[] names);

	string[] GetNames();

	int GetDefaultLimit();

	int GetLength();

	int Merge(ArrayList first, ArrayList second);

	int Validate();
}
