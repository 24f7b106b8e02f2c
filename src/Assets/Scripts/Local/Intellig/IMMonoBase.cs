/*
 * Base for the training module screens; Start adjusts font sizes and each module overrides Enter.
 */
using UnityEngine;
using GlobalUtility;
using xmlSets;

public class IMMonoBase : MonoBehaviour
{
    public IMCfgLine line;

    void Start()
    {
        GUFunc.ChangeFontSize(gameObject);
    }

    public virtual void Enter(IMCfgLine l, IMCfgBase c)
    {
        
    }
}
