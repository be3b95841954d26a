/*
 * Chooses which axes, if any, a random movement may change.
 */
using UnityEngine;

public enum RandomMoveCoordinates {None, XY, XZ, YZ, XYZ};
