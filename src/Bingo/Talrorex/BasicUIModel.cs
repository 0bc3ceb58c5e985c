/*
 * Model base for UI objects: isAllButtonDelegate lets a controller wire every button at once, and
 * the generic form loads typed data T from saved data or from a CSV row named after the
 * GameObject.
 */
using UnityEngine;


namespace Bingo.Talrorex {
    public abstract class BasicUIModel : BasicModel {

        protected BasicUIModel() {

        }

        public virtual bool isAllButtonDelegate { get { return false; } }
    }
    
    public class BasicUIModel<T> : BasicUIModel where T : BasicData, new() {

        public BasicUIModel():base() {

        }

        /// <summary>
        /// Unlike BasicModel&lt;T&gt;, saved data is reported as not included, and csvIncluded is
        /// left to the base class.
        /// </summary>
        public override bool dataIncluded { get { return false; } }

        public new T data {
            get { return base.data as T; }
            set { base.data = value; }
        }

        public override string csvFileName {
            get { return "_SampleCSVListing"; }
        }
		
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
