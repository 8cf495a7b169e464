/*
 * Two expression types that carry a settable multi name and return themselves through getDrag;
 * Multi derives from DragExecution and MultiSub from DragExpression.
 */
using UnityEngine;

public class Multi : DragExecution, IMulti
{
    string myMultiName;
    public string MultiName { get { return myMultiName; } set { myMultiName = value; } }

    public DragExpression getDrag { get { return this; } }
}
public class MultiSub : DragExpression, IMulti
{
    public string myMultiName;
    public string MultiName { get { return myMultiName; } set { myMultiName = value; } }
    public DragExpression getDrag { get { return this; } }
}
