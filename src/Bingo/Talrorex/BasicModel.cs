/*
 * Binds a model to a typed data object T, filled either from saved data or from a CSV row, both
 * looked up by the GameObject's name. Each load path assigns data first and then calls
 * CopyLoadedDataProperties, so the copy works on the newly loaded object.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Bingo.Talrorex {
    public class BasicModel<T> : BasicModel where T : BasicData, new() {

        public BasicModel() {

        }

        /// <summary>
        /// Gets the data in the type of self T.
        /// </summary>
        /// <value>The data.</value>
        public new T data {
            // The as cast returns null when the stored base data is not a T.
            get { return base.data as T; }
            protected set { base.data = value; }
        }

        public override bool dataIncluded { get { return true; } }

        public override bool csvIncluded { get { return true; } }

        
        public override string csvFileName {
            get { return "_SampleCSVListing"; }
        }

        /// <summary>
        /// Loads the saved data of this object.
        /// </summary>
        protected override bool LoadData() {
            data = BasicData.Get<T>(gameObject.name);

            bool loaded = DataHandler.Load<T>(data, gameObject.name);
            if (loaded) {
                CopyLoadedDataProperties();
            }
            return loaded;
        }

        protected override bool LoadCSV() {
            data = CSVHandler.GetInfo<T>(csvFileName, gameObject.name);

            CopyLoadedDataProperties();
            return data != null;
        }
    }

}
