/// <summary>
/// The proxy of an object of kind 2.
/// </summary>
internal class fka : NativeProxy
{
	public ObjectOwner Owner;
}

/// <summary>
/// The proxy of an object of kind 4.
/// </summary>
internal class anb : NativeProxy
{
	public ObjectOwner Owner;
}

/// <summary>
/// The proxy of an object of kind 5.
/// </summary>
internal class b4a : NativeProxy
{
	public ObjectOwner Owner;
}

/// <summary>
/// The proxy of an object of kind 8.
/// </summary>
internal class e4l : NativeProxy
{
	public ObjectOwner Owner;
}
