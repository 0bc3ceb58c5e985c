using UnityEngine;

namespace Bingo.Talrorex
{
    /// <summary>
    /// The model of a state controller; it names the Bingo.State the controller wraps.
    /// </summary>
    public abstract class StateModel : BasicUIModel
    {
        /// <summary>
        /// State names are registered globally (a second State with the same name throws), so
        /// each state controller needs its own name. The default is the GameObject name.
        /// </summary>
        public virtual string stateName
        {
            get { return gameObject.name; }
        }
    }
}
