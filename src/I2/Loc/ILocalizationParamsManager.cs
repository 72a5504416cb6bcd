/*
 * Contract for looking up a named parameter's value as text.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue (string Param);
    }
}
