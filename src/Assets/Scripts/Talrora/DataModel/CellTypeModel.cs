/*
 * Empty class: it holds no data and its constructor does nothing.
 */
using UnityEngine;

namespace Talrora.DataModel
{
    public class CellTypeModel
    {
        public CellTypeModel()
        {

        }
    }
}
