/*
 * Turns a control layer assigned to a layer item into concrete navigation. It either binds the
 * item directly to a channel's single menu function, or clones template layers into hidden layers
 * that share a group key and points the item at the first of them through the GotoLayer function.
 * DropCheckControlLayer is the entry point from a drop: it builds a handler holding the control
 * layer, item, calling layer and function reference, and Process then picks the static,
 * parameter-dependent or alarm/message path. Alarm and message control layers are rebuilt from the
 * project's alarm channels, with one detail layer per channel. SynchronizeDynamicLayersForOutput
 * reruns the alarm and message paths and then re-drops every item that refers to a dynamic control
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Butler.GUI.WPF;
using log4net;
using Butler.Library.CustomLocalization;
using System.Windows.Forms;

namespace RCEdit.Core {
    /// <summary>
    /// Instances are created only through the private constructors below, inside this class; each
    /// holds the state of one processing run.
    /// </summary>
    public class ControlLayerHandler {

        #region private static readonly fields
        // Logger
        private static readonly ILog log = LogManager.GetLogger(typeof(ControlLayerHandler));
        #endregion

        #region public const fields
        /// <summary>
        /// Equals the GroupKey property's "@{0}@" form for a control layer keyed "Alarm".
        /// GetAlarmLayers and GetMessageLayers look up project layers by these values.
        /// </summary>
        public const string GROUP_KEY_ALARM = "@Alarm@";
        public const string GROUP_KEY_MESSAGE = "@Message@";
        /// <summary>
        /// Item key looked up on each alarm/message detail layer to receive the channel's alarm
        /// symbol.
        /// </summary>
        public const string LAYER_ITEM_SYMBOL_KEY = "Symbol";
        #endregion



        #region Private member variables

        private ControlLayer _ControlLayer;
        private LayerItem _LayerItem;
        private Layer _Caller;
        /// <summary>
        /// Stays null for static control layers, so UsedTemplates falls back to the control layer's
        /// own templates. The parameter-dependent path replaces it with the selection made for one
        /// channel.
        /// </summary>
        private Dictionary<String, Dependency> _UsedTemplates = null;
        /// <summary>
        /// Pairs the dropped control layer with its reference object. The processing paths expect
        /// that object to be a Channel and use it for keys, functions and texts.
        /// </summary>
        private FunctionGUIReference _FunctionReference;
        #endregion

        #region Constructor/Destructor

        private ControlLayerHandler() {
        }

        /// <summary>
        /// Used by DropCheckControlLayer. The parameterless constructor leaves item and caller
        /// null; the alarm path checks the item for null, while ProcessDefault dereferences it
        /// unconditionally.
        /// </summary>
        private ControlLayerHandler(ControlLayer c, LayerItem li, Layer caller) {
            this.ControlLayer = c;
            this.LayerItem = li;
            this.Caller = caller;
        }
        #endregion



        #region Private properties
        private ControlLayer ControlLayer {
            get {
                return this._ControlLayer;
            }
            set {
                this._ControlLayer = value;
            }
        }
        private LayerItem LayerItem {
            get { 
                return this._LayerItem; 
            }
            set { 
                this._LayerItem = value;
            }
        }

        private Layer Caller {
            get { 
                return this._Caller; 
            }
            set { 
                this._Caller = value;
            }
        }
        /// <summary>
        /// The getter returns ControlLayer.Templates while no explicit selection was set, so
        /// ProcessDefault sees either the layer's own templates or the channel-specific ones.
        /// </summary>
        public Dictionary<string, Dependency> UsedTemplates {
            get {
                if (null == this._UsedTemplates) {
                    return this.ControlLayer.Templates;
                }
                return this._UsedTemplates;
            }
            set {
                this._UsedTemplates = value;
            }
        }

        private FunctionGUIReference FunctionReference {
            get {
                return this._FunctionReference;
            }
            set { 
                this._FunctionReference = value;
            }
        }

        #endregion



        #region GUI controller methods

        /// <summary>
        /// Each handler here carries only a control layer, so ProcessAlarm skips every LayerItem
        /// step and the no-alarm layer gets a null previous layer. Both the Alarm and the Message
        /// layers go through ProcessAlarm, which tells alarm from message by the layer's dependency
        /// value. Any exception from this chain is shown in an error box instead of propagating.
        /// </summary>
        internal static void SynchronizeDynamicLayersForOutput() {
            try {
                // Dynamic layers - Alarm,Message
                ControlLayer ctrlLyrAlarm=RCEdit.Persistence.Library.Instance.GetControlLayer(ControlLayerKey.Alarm.ToString());
                ControlLayerHandler alarmHandler = new ControlLayerHandler();
                alarmHandler.ControlLayer = ctrlLyrAlarm;
                alarmHandler.ProcessAlarm();

                ControlLayer ctrlLyrMessage = RCEdit.Persistence.Library.Instance.GetControlLayer(ControlLayerKey.Message.ToString());
                alarmHandler = new ControlLayerHandler();
                alarmHandler.ControlLayer = ctrlLyrMessage;
                alarmHandler.ProcessAlarm();
                // Items are re-dropped only after both alarm and message layers have been rebuilt.
                SynchronizeDynamicLayerItems();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, Properties.Resources.Error_DynamicLayers_Sync, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Walks the items of every non-hidden project layer. Items whose ControlLayerKey matches
        /// one of the dynamic control layers the library returns for these keys are dropped again
        /// with a fresh FunctionGUIReference. Without a linked group key, the reference comes from
        /// the item's function data reference; otherwise it comes from the channel named inside
        /// that key.
        /// </summary>
        private static void SynchronizeDynamicLayerItems() {
            List<String> keys = new List<String>();
            keys.Add(ControlLayerKey.Alarm.ToString());
            keys.Add(ControlLayerKey.Message.ToString());
            IEnumerable<ControlLayer> dynamicCtrlLayers = RCEdit.Persistence.Library.Instance.GetDynamicControlLayers(keys);
            if (dynamicCtrlLayers == null)
                return;
            // Copies the layers first because the drops below add generated layers to
            // Project.ActiveProject.Layers, which must not change while it is enumerated. Skipping
            // hidden layers also keeps generated layers from being re-dropped.
            ObservableCollection<Layer> layersPopup = new ObservableCollection<Layer>();
            foreach (Layer tmpLayer in Project.ActiveProject.Layers) {
                if (LayerType.HiddenLayer.Equals(tmpLayer.Type)) 
                    continue;
                layersPopup.Add(tmpLayer);
            }
            // Linked group keys already cleared in this pass.
            List<String> processedGroups = new List<String>();
            foreach (Layer sourceLayer in layersPopup) {
                foreach (LayerItem li in sourceLayer.Childs) {
                    if (li.ControlLayerKey == null)
                        continue;
                    // see whether it is key for dynamic control layer
                    ControlLayer dynamicCtrlLayer = null;
                    foreach(ControlLayer dynCtrlLyr in dynamicCtrlLayers) {
                        if (dynCtrlLyr.Key.Equals(li.ControlLayerKey)) {
                            dynamicCtrlLayer = dynCtrlLyr;
                            break;
                        }
                    }
                    if (dynamicCtrlLayer==null)
                        continue;
                    // yes, it is, we have found its assigned control layer by its key
                    // because it is dynamic layer, we have build the linked layer group key based on the reference key
                    // generate all linked layers using template
                    string linkedGroupKey = li.LinkedLayerGroupKey;
                    Channel refObject =null;
                    bool usedLinkGroupKey=false;
                    if (null == linkedGroupKey) {
                        refObject = Project.ActiveProject.GetFunctionDataReference(li.FunctionKey);
                    }
                    else {
                        usedLinkGroupKey = true;
                        string chKey=string.Empty;
                        // ProcessDefault builds group keys as "controlKey:referenceKey:". For
                        // example, "Heat:Ch7:" splits to ["Heat","Ch7",""] and "Ch7" is looked up
                        // as a channel; a key without a colon leaves chKey empty.
                        string[] sourceArray = linkedGroupKey.Split(new char[] { ':' });
                        if (sourceArray.Length > 1)
                            chKey = sourceArray[1];
                        refObject = Project.ActiveProject.GetChannel(chKey);
                    }
                    
                    // re-generate all dynamic templates
                    if (refObject != null) {
                        // Reached only with a reference object; when none is found, the item keeps
                        // its current state.
                        if (usedLinkGroupKey) {
                            // ClearControlLayer(true) runs only for the first item of a group. A
                            // later item in the same group therefore does not clear what the
                            // earlier drop regenerated.
                            if (!processedGroups.Contains(linkedGroupKey)) {
                                // already dynamic - cleanup before
                                li.ClearControlLayer(true);
                                processedGroups.Add(linkedGroupKey);
                            }
                        }
                        DropCheckControlLayer(new FunctionGUIReference(dynamicCtrlLayer, refObject), li, sourceLayer);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns false and changes nothing when the item or layer is null. Returns false after
        /// clearing the item when the reference or its control layer is missing. Otherwise it
        /// updates and processes the item and returns true. Symbol and text are filled only when
        /// still empty, and the item's control layer is cleared and rekeyed only when the key
        /// differs.
        /// </summary>
        internal static bool DropCheckControlLayer(FunctionGUIReference droppedFunc, LayerItem li, Layer updatedLayer) {
            bool processed = false;
            if (li == null || null == updatedLayer)
                return processed;
            
            if (droppedFunc == null || null == droppedFunc.Control) {
                li.ClearControlLayer();
                return processed;
            }
            
            ControlLayer ctrlLayerNew = droppedFunc.Control;
            
            processed = true;
            if (li.Symbol == null && null!=ctrlLayerNew.Symbol) {
                li.Symbol = ctrlLayerNew.Symbol;
            }
            // set text, if not set
            if (String.IsNullOrEmpty(li.Text))
                li.Text = droppedFunc.NameDisplay;
            if (!ctrlLayerNew.Key.Equals(li.ControlLayerKey)) {
                li.ClearControlLayer();
                li.ControlLayerKey = ctrlLayerNew.Key;
            }
            
            // generate layer key
            if (String.IsNullOrEmpty(updatedLayer.Key)) {
                // The updated layer becomes the back target of the first generated hidden layer,
                // so it gets a GUID key if it has none.
                updatedLayer.Key = Guid.NewGuid().ToString();
            }
            
            // popupCtrlLayerHandler
            ControlLayerHandler popupCtrlLayerHandler = new ControlLayerHandler(ctrlLayerNew, li, updatedLayer);
            
            popupCtrlLayerHandler.FunctionReference = droppedFunc;
            
            // Process can throw, for instance when a channel matches no template and no single
            // function; the exception reaches the caller.
            popupCtrlLayerHandler.Process();
            return processed;
        }

        /// <summary>
        /// Returns a clone, so the default list stays untouched. When Dependency is "Language", one
        /// item per active project language is appended with the language Id as its text, e.g. two
        /// active languages "de" and "en" add two items after the cloned ones. Any other dependency
        /// returns the plain clone, and null input returns null.
        /// </summary>
        public static ControlList ProcessControlList(ControlList ctrlLstDefault) {
            if (null == ctrlLstDefault) 
                return null;
            // Make a copy, we don't want to change the original!!
            ControlList ctrlList=(ControlList)ctrlLstDefault.Clone();
            if (!String.IsNullOrEmpty(ctrlList.Dependency)) { // not empty
                switch(ctrlList.Dependency) {
                    case "Language":
                        foreach (Language l in Project.ActiveProject.Languages) {
                            if (!l.IsActive) continue;
                            ControlListItem item = new ControlListItem();
                            item.Text = l.Id;
                            ctrlList.Items.Add(item);
                        }
                        break;
                    default: // Nothing
                        
                        break;
                }
            }
            return ctrlList;
        }

        /// <summary>
        /// Clears the item, then takes one of two routes. Without templates, the channel must offer
        /// exactly one menu function, which the item calls directly with no target layer; zero or
        /// several functions throw. With templates, the item gets a linked group key and a
        /// GotoLayer function. Its target is either the first existing layer of that group or the
        /// first of newly generated hidden layers, one per template.
        /// </summary>
        private void ProcessDefault() {
            LayerItem.ClearControlLayer();

            ControlLayer c = this.ControlLayer;
            LayerItem li = this.LayerItem;
            Layer sourceLayer = this.Caller;

            li.ControlLayerKey=c.Key;
            if (null == this.UsedTemplates || 0==this.UsedTemplates.Count) { // No templates
                    // Reference object is channel !
                    Channel refCh = this.FunctionReference.Reference as Channel;
                    // No channel !
                    if (null == refCh) {
                        throw new Exception("Channel data not available for menu item='" + LayerItem.DisplayName + "' in layer=" + Caller.Name + "!");
                    }
                    IEnumerable<Function> functions = refCh.GetFunctionsUsedInMenu();
                    if (0==functions.Count()) {
                        throw new Exception("Control layer processing: there is no layer template or function to match the channel '" 
                            + refCh.DisplayName + "' conditions!");
                    }
                    if(functions.Count()>1) {
                        throw new Exception("Control layer processing: there is no layer template to match the channel '"
                            +refCh.DisplayName + "' conditions and more than one function is available!");
                    }
                    li.TargetLayer=null;
                    li.Function=functions.First();
            }
            else {
                // A reference key "Ch7" becomes "Ch7:", so control layer "Heat" yields group key
                // "Heat:Ch7:". A null reference key gives "Heat:" and no name prefix on generated
                // layers.
                string referenceKey=this.FunctionReference.GetReferenceKey();
                if (null!=referenceKey) {
                    referenceKey+=":";
                }

                string groupKey = string.Format("{0}:{1}",c.Key,referenceKey);

                this.LayerItem.LinkedLayerGroupKey = groupKey;
                // check whether the layers required (templates) are already instantiated
                IEnumerable<Layer> layers=Project.ActiveProject.GetLayersByGroup(groupKey);
                // Layers already generated for the same control layer and reference are reused
                // rather than cloned again.
                if (null !=layers && layers.Count()>0) {
                    li.Function = RCEdit.Persistence.Library.Instance.GetFunction("GotoLayer");
                    // When the library has no GotoLayer function, the item is left with a null
                    // Function and no target.
                    if (null == li.Function)
                        return;
                    li.TargetLayer=layers.First();
                }
                else {

                    List<Layer> hiddenLayers = new List<Layer>();
                    // for all templates, generate layer
                    foreach (String layerTemplate in UsedTemplates.Keys) {
                        // clone template layer and activate it (replace reference key, groupkey, layerkey
                        string layerKey = String.Format("{0}:{1}{2}", Guid.NewGuid().ToString(), referenceKey, layerTemplate);
                        // For reference "Ch7:" the layer key is "<guid>:Ch7:" plus the template
                        // key, and the name is "Ch7:" plus the template's name. Each clone is
                        // added to the project before the chain is linked.
                        Layer l = GenerateLayer(layerTemplate, groupKey, layerKey, referenceKey);
                        Project.ActiveProject.Layers.Add(l);
                        hiddenLayers.Add(l);
                    }
                    // process all hidden layers, set up referenceObject
                    ProcessHiddenLayers(hiddenLayers, sourceLayer, this.FunctionReference.Reference);
                    // Layers are chained in the dictionary's key order, the first pointing back at
                    // the source layer; the item jumps to that first one.
                    if (hiddenLayers.Count()>0) {
                        li.Function = RCEdit.Persistence.Library.Instance.GetFunction("GotoLayer");
                        if (null == li.Function)
                            return;
                        li.TargetLayer=hiddenLayers[0];
                    }
                }
            }
        }

        /// <summary>
        /// Generates with sort order 0.
        /// </summary>
        private static Layer GenerateLayer(string templateKey,string groupKey,string layerKey, string refKey) {
            return GenerateLayer(templateKey,groupKey,layerKey, refKey, 0);
        }

        /// <summary>
        /// Clones the template and turns the clone into a hidden layer with the given group key,
        /// key and sort order (LayerID), named refKey followed by the template name. An unknown
        /// template is logged and raises an exception.
        /// </summary>
        internal static Layer GenerateLayer(string templateKey,string groupKey,string layerKey, string refKey,int tempSortOrder) {
            Layer layerTemplate = RCEdit.Persistence.Library.Instance.GetTemplateLayer(templateKey);
            if (null == layerTemplate) {
                log.ErrorFormat("GenerateLayer: template={0} not found !",templateKey);
                throw new Exception("Unable to instantiate template "+templateKey+" !");
            }
            string layerName = string.Format("{0}{1}", refKey, layerTemplate.Name);
            // clone template layer and activate it (replace reference key, groupkey, layerkey
            Layer l=(Layer)layerTemplate.Clone();
            l.GroupKey = groupKey;
            l.Key = layerKey;
            l.Name = layerName;
            l.Type = LayerType.HiddenLayer;
            l.LayerID=tempSortOrder;
            return l;
        }

        /// <summary>
        /// With no control layer, nothing happens. A non-dynamic layer goes straight to
        /// ProcessDefault with its own templates. A dynamic layer keyed Alarm or Message rebuilds
        /// the alarm/message layers, and any other dynamic layer first selects templates by
        /// channel.
        /// </summary>
        public void Process() {
            if (null == this.ControlLayer)
                return;
            if (this.ControlLayer.Dynamic) {
                if (ControlLayerKey.Alarm.ToString().Equals(this.ControlLayer.Key) || ControlLayerKey.Message.ToString().Equals(this.ControlLayer.Key)) {
                    ProcessAlarm();
                }
                else {
                    ProcessWithParameterDependency();
                }
            }
            else
                ProcessDefault();
        }

        /// <summary>
        /// Requires a Channel reference and throws otherwise. The control layer selects the
        /// templates matching that channel, and ProcessDefault then instantiates them.
        /// </summary>
        private void ProcessWithParameterDependency() {
            this.UsedTemplates = new Dictionary<string, Dependency>();
            Channel refCh = this.FunctionReference.Reference as Channel;
            if (null == refCh) {
                throw new Exception("Channel data not available for menu item='" + LayerItem.DisplayName + "' in layer=" + Caller.Name + "!");
            }
            this.UsedTemplates = ControlLayer.GetUsedTemplates(refCh);
            ProcessDefault();
        }

        private string GroupKey {
            get {
                return string.Format("@{0}@",ControlLayer.Key);
            }
        }

        /// <summary>
        /// Output elements are cleared first because GenerateAlarmDetailLayers adds one per
        /// channel. The no-alarm layer is prepared before the details, and unused layers are
        /// cleaned up last. With no channels, everything is cleaned and the item's control layer
        /// cleared. With channels, the item gets GotoLayer targeting the no-alarm layer.
        /// </summary>
        private void ProcessAlarm() {
            bool isAlarm=IsAlarm(ControlLayer.Dependency);
            // Clean output list, we will add it later, but clean here
            AlarmOutputHandler.CleanUpOutputElements(isAlarm);
            AlarmLayers detailsHandler = null;
            AlarmLayerType detailsLayerType=isAlarm?AlarmLayerType.Alarm:AlarmLayerType.Message;
            detailsHandler = new AlarmLayers(detailsLayerType, GroupKey);
            List<Channel> alarmChannels=Project.ActiveProject.GetAlarmChannels(isAlarm); // get all alarm/message functions from all alarm services
            if (alarmChannels==null|| alarmChannels.Count==0) {
                // hide all alarm/message parameters - we have no alarm/message
                log.DebugFormat("ProcessAlarm: no {0} channel!",isAlarm?"alarm":"message");
                detailsHandler.CleanupUnusedLayers(true);
                if(null!=LayerItem)
                    LayerItem.ClearControlLayer();
                return;
            }
            // NO ALARM Layer
            GenerateNoAlarm(detailsHandler);
            // GROUP KEY FOR LINKED LAYER GROUP
            if (null != LayerItem)
                LayerItem.LinkedLayerGroupKey=GroupKey;
            // Details
            GenerateAlarmDetailLayers(alarmChannels, detailsHandler);
            // cleanup
            detailsHandler.CleanupUnusedLayers(false);
            // alarm/message button tagret
            if (this.LayerItem != null && null != detailsHandler.NoAlarm) {
                // SET ALARM/MESSAGE BUTTONS TARGETS
                this.LayerItem.Function = RCEdit.Persistence.Library.Instance.GetFunction("GotoLayer");
                if (null == this.LayerItem.Function)
                    return;
                this.LayerItem.TargetLayer=detailsHandler.NoAlarm;
            }
        }

        /// <summary>
        /// Needs an "ETSParameter" dependency whose value converts to an integer. Nonzero means
        /// alarm and zero means message, so "1" gives true and "0" false. Conversion failures are
        /// rethrown with the original message appended.
        /// </summary>
        private bool IsAlarm(Dependency d) {
            if (null == d) {
                throw new Exception("Unable to get alarm type: depndency is null!");
            }
            if (String.IsNullOrEmpty(d.Type) || !"ETSParameter".Equals(d.Type)) {
                throw new Exception("Unable to get alarm type: dependency type is incorrect!");
            }
            bool isAlarm;
            try {
                isAlarm = Convert.ToBoolean(Convert.ToInt32(d.Value));
            }
            catch(Exception e) {
                throw new Exception("Unable to get alarm type: unable to read parameter value! "+e.Message);
            }
            return isAlarm;
        }

        /// <summary>
        /// For each channel, takes a detail layer from the handler and registers an output element
        /// tying channel and layer together. It then resolves texts with ProcessHiddenLayer,
        /// passing home but no previous or next layer, and sets the symbol and label. Alarm
        /// functions read the AlarmSymbol parameter and others AlarmSymbolValue0; a missing
        /// parameter leaves the symbol null.
        /// </summary>
        private void GenerateAlarmDetailLayers(List<Channel> alarmChannels, AlarmLayers detailsHandler) {
            Layer home = Project.ActiveProject.GetHomeLayer();
            foreach(Channel ch in alarmChannels) {
                // detail layer
                Layer l = detailsHandler.GetLayer();
                // add to output elements - so they gets updated 
                AlarmOutputElement el = new AlarmOutputElement(ch);
                el.DetailLayer = l;
                AlarmOutputHandler.OutputElements.Add(el);
                // process layer
                ProcessHiddenLayer(l, null, home, null, ch);
                // get alarm symbol
                string symbol = null;
                if (AlarmOutputHandler.IsAlarmFunction(ch)) {
                    symbol=AlarmOutputHandler.GetAlarmParameter(ch, AlarmParamName.AlarmSymbol.ToString());
                }
                else {
                    symbol = AlarmOutputHandler.GetAlarmParameter(ch, AlarmParamName.AlarmSymbolValue0.ToString());
                }
                Symbol s = null;
                if (null != symbol) {
                    s = Project.ActiveProject.ActiveSkin.FindAlarmSymbol(symbol);
                }
                ProcessAlarmDetail(l, ch,s);
            }
        }

        /// <summary>
        /// The handler must supply a no-alarm layer or this throws. That layer is linked back to
        /// the calling layer, which is null during output synchronization.
        /// </summary>
        private void GenerateNoAlarm(AlarmLayers detailsLayers) {
            // Preconditions
            Layer noAlarmLayer = detailsLayers.NoAlarm;
            if (null == noAlarmLayer) {
                throw new Exception("Unable to generate \"No alarm\" layer.");
            }
            Layer home = Project.ActiveProject.GetHomeLayer();
            ProcessHiddenLayer(noAlarmLayer, this.Caller, home, null,null);
        }

        /// <summary>
        /// Writes the symbol, possibly null, into the item keyed "Symbol", and the label
        /// translation key into item "2_1". Alarm functions use AlarmTextDisplay and others
        /// AlarmTextValue0; a missing value is written as empty text. Missing items are skipped.
        /// </summary>
        private void ProcessAlarmDetail(Layer detailLayer, Channel c,Symbol s) {
            if (null == detailLayer)
                return;
            LayerItem symbolItem = detailLayer.GetItem(ControlLayerHandler.LAYER_ITEM_SYMBOL_KEY);
            if (null != symbolItem) {
                symbolItem.Symbol=s;
            }
            bool isAlarmFunction=AlarmOutputHandler.IsAlarmFunction(c);
            LayerItem labelItem = detailLayer.GetItem("2_1");
            if (null != labelItem) {
                string labelTranslationKey = null;
                if (isAlarmFunction) {
                    labelTranslationKey = AlarmOutputHandler.GetAlarmParameter(c, AlarmParamName.AlarmTextDisplay.ToString());
                }
                else {
                    labelTranslationKey = AlarmOutputHandler.GetAlarmParameter(c, AlarmParamName.AlarmTextValue0.ToString());
                }
                if (null==labelTranslationKey)
                    labelTranslationKey="";
                labelItem.Text = labelTranslationKey;
            }
        }


        #endregion

        #region Shared methods

        /// <summary>
        /// Returns null for a null key; otherwise returns the group's layers sorted by
        /// LayerTemplate descending. Because LINQ sorts are stable, layers with equal LayerTemplate
        /// keep ascending LayerID order.
        /// </summary>
        internal static List<Layer> GetLayers(string groupKey) {
            if (null == groupKey)
                return null;
            return Project.ActiveProject.Layers.Where(layer => groupKey.Equals(layer.GroupKey)).OrderBy(layer => layer.LayerID).OrderByDescending(layer => layer.LayerTemplate).ToList<Layer>();
        }

        public static List<Layer> GetMessageLayers() {
            return GetLayers(ControlLayerHandler.GROUP_KEY_MESSAGE);
        }

        public static List<Layer> GetAlarmLayers() {
            return GetLayers(ControlLayerHandler.GROUP_KEY_ALARM);
        }

        /// <summary>
        /// Links layers into a chain. For A, B and C: A goes back to the source layer and forward
        /// to B, B sits between A and C, and C goes back to B with no next, so C's GotoNext item is
        /// ignored.
        /// </summary>
        private static void ProcessHiddenLayers(List<Layer> hiddenLayers,Layer prevLayer,object reference) {
            Layer home = Project.ActiveProject.GetHomeLayer();
            for(int i=0;i<hiddenLayers.Count();i++) {
                Layer layer=hiddenLayers[i];
                Layer prev=null;
                if(i==0) {
                    prev = prevLayer;
                }
                else {// if not first, link with previous
                    prev=hiddenLayers[i-1];
                }
                Layer next=null;
                if(i<hiddenLayers.Count()-1) {
                    next=hiddenLayers[i+1];
                }
                ProcessHiddenLayer(layer, prev, home,next, reference);
            }
        }

        // Pre condition: hidden layer is a layer with LayerType.HiddenLayer !!!

        private static void ProcessHiddenLayer(Layer layer, Layer prev, Layer home, Layer next, object referenceObject) {
            if (null == layer)
                return;
            // A reference that is not a Channel leaves refObject null, which skips text
            // dependencies and sub-function rebinding.
            Channel refObject = referenceObject as Channel;
            
            // A "Channel"/"Name" text dependency copies the channel names and skips SyncText. An
            // "ETSParameter" dependency sets the localized parameter value, and SyncText still
            // runs afterwards.
            foreach (LayerItem li in layer.Childs) {
                bool textSet=false;
                if (null != li.TextDependency && null!=refObject) {
                    if ("ETSParameter".Equals(li.TextDependency.Type)) {
                        LocalizedResource r = refObject.GetDevParameterLocalizedValue(li.TextDependency.ParameterKey);
                        if (null != r) {
                            li.Texts=r;
                        }
                    }
                    else if ("Channel".Equals(li.TextDependency.Type)) {
                        if ("Name".Equals(li.TextDependency.ParameterKey)) {
                            li.Texts=refObject.Names;
                            textSet=true;
                        }
                    }

                }
                // we only have to concern about the references which are in menu
                if(!textSet)  // if the text was set from other source then we don't have to call SyncText - localization is not needed - we set it already
                    li.SyncText();
                // next-prev
                if (null == li.Function)
                    continue;
                // GotoPrevious and GotoLayer both go to prev, GotoHome goes to home, and GotoNext
                // goes to next and is ignored when there is none. Other keys keep their target.
                if (li.IsMenuItem) {
                    switch (li.Function.Key){
                        case "GotoPrevious":
                        case "GotoLayer":
                            li.TargetLayer=prev;
                            break;
                        case "GotoHome":
                            li.TargetLayer=home;
                            break;
                        case "GotoNext":
                            li.TargetLayer=next;
                            li.Ignore=(null != next)?false:true;
                            break;
                        default: // Nothing
                            break;
                    }
                }
                else {
                    // We have to set up layer referenced by parameter- usually functioninstance - used for temperature modes (HeatingMode, HeatingModeTargetTemp)
                    if ("GotoHeatingModes".Equals(li.Function.Key)) {
                        // The Target parameter holds the heating-mode template key, which is
                        // resolved to the project layer created from that template.
                        Parameter btnLayerParameter = li.Function.GetParameter("Target"); // this will be heating mode template key, NOT FINAL UUID KEY !
                        if (null != btnLayerParameter) {
                            string heatingModeUUIDTemplateKey = btnLayerParameter.Value;
                            li.TargetLayer = Project.ActiveProject.GetLayerByTemplateKey(heatingModeUUIDTemplateKey);
                        }
                    }
                }
                // FunctionDataReferences
                if (!String.IsNullOrEmpty(li.SubFunctionType) && null != referenceObject) {
                    // The item's function is replaced by the channel's function of the given
                    // sub-type, and the channel becomes its data reference.
                    if (null != refObject) {
                        // process with device function !
                        // this function temp data=copy of data in device
                        li.Function = refObject.GetFunctionBySubtype(li.SubFunctionType);
                        li.FunctionDataReference = refObject;
                    }
                }
            }
        }

        #endregion
    }
}
