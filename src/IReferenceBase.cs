/// <summary>
/// Contract pairing a settable RBName with an OnRBNameChanging callback.
/// </summary>
public interface IReferenceBase
{
  string RBName { get; set; }
  void OnRBNameChanging();
}
