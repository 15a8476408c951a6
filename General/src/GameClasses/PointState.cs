/*
 * Holds a grid coordinate and the per-cell map state: a sea flag, the previous owner id and the
 * current owner id, where CurOwner is read elsewhere as a country id.
 */
using General.Utils;
using General.LangRes;

namespace General.GameClasses
{
    public class TPoint
    {
        public int x;
        public int y;
    }

    public class PointState
    {
        public bool isSeaPoint;
        public byte lastOwner;
        public byte CurOwner;
        public TPoint point;
    }
}
