/*
 * Contract for anything offering a prompt string, a world position and an Interact action.
 */
using UnityEngine;

namespace Realm
{
    public interface IInteractable
    {
        string Prompt { get; }
        Vector3 Position { get; }
        void Interact();
    }
}
