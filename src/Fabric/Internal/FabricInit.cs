/*
 * Empty MonoBehaviour that declares no members of its own.
 */
using UnityEngine;
using Fabric.Runtime;

namespace Fabric.Internal {
    public class FabricInit : MonoBehaviour {
	}
}
