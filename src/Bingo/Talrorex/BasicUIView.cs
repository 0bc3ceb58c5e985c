/*
 * Gives a UI view lazy access to its child components, grouped by type, and manages listeners on
 * its buttons. Each RCollection is built on first use with isFirstParentUIView as its filter, so
 * it should hold only components that belong to this view and not to a nested BasicUIView, unless
 * persistent turns that filter off. The button methods work through the buttons collection. The
 * uButton variants skip plain Buttons, and each setter clears runtime listeners before adding, so
 * an event holds one delegate set from code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Collections.Generic;
using DG.Tweening;

using Bingo.Talrorex;

namespace Bingo.Talrorex {

    public abstract class BasicUIView : BasicView {

        /// <summary>
        /// When true, isFirstParentUIView accepts every component, so collections also include
        /// components owned by nested views.
        /// </summary>
        public bool persistent = false;

        private RCollection<Image> _images;
        private RCollection<CanvasGroup> _canvasGroup;
        private RCollection<RectTransform> _rects;
        private RCollection<Slider> _slider;
        private RCollection<Button> _buttons;
        private RCollection<EventTrigger> _eventTriggers;
        private RCollection<Text> _texts;
        private RCollection<InputField> _inputFields;
        private RCollection<Transform> _panels;

        protected BasicUIView() {

        }

        /// <summary>
        /// Built once on first access and reused afterwards; the other typed collections below
        /// follow the same pattern.
        /// </summary>
        public RCollection<Image> images {
            get {
                if (_images == null) {
                    _images = new RCollection<Image>(gameObject, isFirstParentUIView);
                }
                return _images;
            }
        }
        public RCollection<CanvasGroup> canvasGroup {
            get {
                if (_canvasGroup == null) {
                    _canvasGroup = new RCollection<CanvasGroup>(gameObject, isFirstParentUIView);
                }
                return _canvasGroup;
            }
        }
        public RCollection<RectTransform> rects {
            get {
                if (_rects == null) {
                    _rects = new RCollection<RectTransform>(gameObject, isFirstParentUIView);
                }
                return _rects;
            }
        }
        public RCollection<Slider> slider {
            get {
                if (_slider == null) {
                    _slider = new RCollection<Slider>(gameObject, isFirstParentUIView);
                }
                return _slider;
            }
        }
        public RCollection<Button> buttons {
            get {
                if (_buttons == null) {
                    _buttons = new RCollection<Button>(gameObject, isFirstParentUIView);
                }
                return _buttons;
            }
        }
        public RCollection<EventTrigger> eventTriggers {
            get {
                if (_eventTriggers == null) {
                    _eventTriggers = new RCollection<EventTrigger>(gameObject, isFirstParentUIView);
                }
                return _eventTriggers;
            }
        }

        public RCollection<Text> texts {
            get {
                if (_texts == null) {
                    _texts = new RCollection<Text>(gameObject, isFirstParentUIView);
                }
                return _texts;
            }
        }
        public RCollection<InputField> inputFields {
            get {
                if (_inputFields == null) {
                    _inputFields = new RCollection<InputField>(gameObject, isFirstParentUIView);
                }
                return _inputFields;
            }
        }

        public RCollection<Transform> panels {
            get {
                // Same ownership filter, narrowed to Transforms whose name contains the
                // case-sensitive substring Panel, e.g. LoginPanel but not loginpanel.
                return _panels ?? (_panels = new RCollection<Transform>(gameObject, (trans) => {
                    return isFirstParentUIView(trans) && trans.name.Contains("Panel");
                }));
            }
        }


        #region manage button click delegates

        public void SetButtonClickDelegate(string name, UnityAction del) {
            // Replaces, rather than adds to, the runtime listeners on the named Button; if the
            // lookup yields null nothing changes.
            Button btn = buttons[name];
            if (btn != null) {
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(del);
            }
        }

        public void SetButtonClickDelegate(string name, UnityAction<uButton> del) {
            // The as cast yields null for a plain Button, so only a uButton gets the delegate.
            uButton btn = buttons[name] as uButton;
            if (btn != null) {
                btn.onUClick.RemoveAllListeners();
                btn.onUClick.AddListener(del);
            }
        }

        public void SetButtonDownDelegate(string name, UnityAction<uButton> del) {
            uButton btn = buttons[name] as uButton;
            if (btn != null) {
                btn.onUDown.RemoveAllListeners();
                btn.onUDown.AddListener(del);
            }
        }

        public void SetAllButtonClickDelegate(UnityAction<uButton> del) {
            // The cache is refreshed before it is read here, unlike in CleanButtonDelegates.
            buttons.Refresh(true);

            // Each name maps to a list, so several buttons that share a name all get the delegate;
            // plain Buttons are skipped.
            Dictionary<string, List<Button>> collection = buttons.cache;
            foreach (List<Button> btnlist in collection.Values) {
                for (int i = 0; i < btnlist.Count; i++) {
                    uButton btn = btnlist[i] as uButton;
                    if (btn == null) continue;
                    btn.onUClick.RemoveAllListeners();
                    btn.onUClick.AddListener(del);
                }
            }
        }

        //Removes all Delegates.
        public void CleanButtonDelegates() {
            // Clears onClick on every cached button and, for a uButton, onUClick and onUDown too;
            // RemoveAllListeners leaves listeners set in the Inspector in place.
            foreach (List<Button> btnlist in buttons.cache.Values) {
                for (int i = 0; i < btnlist.Count; i++) {
                    btnlist[i].onClick.RemoveAllListeners();
                    uButton btn = btnlist[i] as uButton;
                    if (btn == null) continue;
                    btn.onUClick.RemoveAllListeners();
                    btn.onUDown.RemoveAllListeners();
                }
            }
        }

        #endregion

        public void SetTextString(string key, object valStr) {
            // Formatting through {0} turns any object into its string form and a null value into
            // an empty string.
            texts[key].text = string.Format("{0}", valStr);
        }

        /// <summary>
        /// Decides whether a component belongs to this view. GetComponentInParent starts at the
        /// component's own object. So when the component sits on a BasicUIView's own object that
        /// has a parent, including this view's own object, the check moves up to the parent and the
        /// view above decides. Otherwise the nearest view must have the same GameObject name as
        /// this one, and if no view is found the result is false.
        /// </summary>
        private bool isFirstParentUIView<T>(T obj) where T : Component {
            if (persistent) return true;
            
            Transform selfTrans = obj.transform;
            BasicUIView otherUIView = obj.GetComponentInParent<BasicUIView>();
            if (otherUIView != null && otherUIView.transform == selfTrans && selfTrans.parent != null) {
                return isFirstParentUIView(selfTrans.parent);
            } else return otherUIView != null && otherUIView.name == this.name;
        }
    }
}
