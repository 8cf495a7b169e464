/// <summary>
/// Contract exposing a settable MultiName and a read-only DragExpression.
/// </summary>
public interface IMulti
{
  string MultiName { get; set; }
  DragExpression getDrag { get; }
}
