namespace SeldeVia
{
	/// <summary>
	/// UnKnown is -1, so iPA starts the implicit count at 0.
	/// </summary>
	public enum PackageType
	{
        iPA,
        PXL,
        Deb,
        Apk,
        UnKnown = -1
	}
    /// <summary>
    /// Each value is a distinct power of ten from 10 to 10000, and 0 means unknown.
    /// </summary>
    public enum UpdateType
    {
        CrackUrl = 10000,
        TongbuUrl = 1000,
        AppstoreUrl = 100,
        CheckInStore = 10,
        UnKnown = 0
    }
	public enum UIDeviceFamily {
        /// <summary>
        /// Unknow Device
        /// </summary>
        Unknow = -1,
		/// <summary>
		/// Universal iPhoneAndiPad Device
		/// </summary>
		iPhoneAndiPad = 0,
		/// <summary>
		/// iPhone Device
		/// </summary>
		iPhone = 1,
		/// <summary>
		/// iPad Device
		/// </summary>
		iPad = 2
	}

    /// <summary>
    /// Values are implicit from 0 in the order listed, with None last at 10.
    /// </summary>
    public enum HouseArrestType
    {
        App,
        Video,
        EBook,
        Document,
        FileSystem,
        Internal,
        Backup,
        ResourceOne,
        ResourceTwo,
        TuiPlist,
        None
    }
}
