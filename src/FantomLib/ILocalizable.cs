/*
 * Implementers apply their texts for a given Unity system language.
 */
using UnityEngine;

namespace FantomLib
{
    public interface ILocalizable
    {
        void ApplyLocalize(SystemLanguage language);
    }
}
