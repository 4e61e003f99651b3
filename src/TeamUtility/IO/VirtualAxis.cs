/*
 * Callback for axis scanning. It receives an axis index and extra arguments and returns a bool.
 */
using UnityEngine;

namespace TeamUtility.IO
{
    public delegate bool AxisScanHandler(int axis, object[] args);
}
