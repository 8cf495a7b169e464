/// <summary>
/// Low four bits pick media kinds (Any sets all four); 0x10 adds Shared.
/// </summary>
public enum ResStateEnum { Picture = 0x01, Sound = 0x02, Movie = 0x04, Model = 0x08, Any = 0x0f,
  Shared = 0x10, SharedPicture = 0x11, SharedSound = 0x12, SharedMovie = 0x14, SharedModel = 0x18 };
