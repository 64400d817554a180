/*
 * Authors' library: the virtual magazine's page areas. A generator asset gives each area drawn on a
 * two-page spread its metadata string.
 */
using UnityEngine;

namespace EduUtils.Interface.VirtualRevista.Areas.Internal
{
    /// <summary>
    /// One rectangle drawn on a spread, on its left or right page.
    /// </summary>
    public class DrawnArea
    {
        public enum DrawSide
        {
            Left,
            Right
        }

        public DrawSide Side { get; }

        public DrawnArea(DrawSide side)
        {
            Side = side;
        }
    }

    public abstract class AbstractMetadataGenerator : ScriptableObject
    {
        /// <summary>
        /// The metadata of area, the indexOnPage-th area of the spread whose left page is
        /// leftPageNumber.
        /// </summary>
        public abstract string Generate(DrawnArea area, int leftPageNumber, int indexOnPage);

        /// <summary>
        /// Forgets any state kept between areas, before a new pass over the areas.
        /// </summary>
        public abstract void Reset();
    }
}
