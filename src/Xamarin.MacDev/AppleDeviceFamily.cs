namespace Xamarin.MacDev {
	// The product family ids of Apple's devices (UIDeviceFamily / productFamilyID).
	public enum AppleDeviceFamily {
		IPhone = 1,
		IPad = 2,
		TV = 3,
		Watch = 4,
		IPod = 5,
	}
}
