/*
 * An internal class that declares no members of any kind.
 */
using UnityEngine;

internal class EmptyMarker {
}
