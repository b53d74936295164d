using System.Runtime.Serialization;


namespace MultipleImageUploader.TelriNia.Services.GetSetImages {
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/TelriNia.Xrm.PowerPack.PowerSurvey.WcfS" +
        "ervice", Name="ImageType")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ImageType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnKnown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thumbnail = 2,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImageItem", Namespace="http://schemas.datacontract.org/2004/07/TelriNia.Xrm.PowerPack.PowerSurvey.WcfS" +
        "ervice")]
    public partial class ImageItem : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string ImageField;
        
        private string NameField;
        
        private MultipleImageUploader.TelriNia.Services.GetSetImages.ImageType TypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Image {
            get {
                return this.ImageField;
            }
            set {
                if ((object.ReferenceEquals(this.ImageField, value) != true)) {
                    this.ImageField = value;
                    this.RaisePropertyChanged("Image");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public MultipleImageUploader.TelriNia.Services.GetSetImages.ImageType Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TelriNia.Services.GetSetImages.IImage")]
    public interface IImage {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Retrieve", ReplyAction="http://tempuri.org/IImage/RetrieveResponse")]
        System.IAsyncResult BeginRetrieve(string orgId, bool thumbnails, System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> EndRetrieve(out string Errorlog, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Save", ReplyAction="http://tempuri.org/IImage/SaveResponse")]
        System.IAsyncResult BeginSave(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState);
        
        void EndSave(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IImage/Delete", ReplyAction="http://tempuri.org/IImage/DeleteResponse")]
        System.IAsyncResult BeginDelete(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState);
        
        void EndDelete(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class RetrieveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public RetrieveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem>)(this.results[0]));
            }
        }
        
        public string Errorlog {
            get {
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SaveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        public SaveCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DeleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        public DeleteCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ImageClient : System.ServiceModel.ClientBase<MultipleImageUploader.TelriNia.Services.GetSetImages.IImage>, MultipleImageUploader.TelriNia.Services.GetSetImages.IImage {
        
        private BeginOperationDelegate onBeginRetrieveDelegate;
        
        private EndOperationDelegate onEndRetrieveDelegate;
        
        private System.Threading.SendOrPostCallback onRetrieveCompletedDelegate;
        
        private BeginOperationDelegate onBeginSaveDelegate;
        
        private EndOperationDelegate onEndSaveDelegate;
        
        private System.Threading.SendOrPostCallback onSaveCompletedDelegate;
        
        private BeginOperationDelegate onBeginDeleteDelegate;
        
        private EndOperationDelegate onEndDeleteDelegate;
        
        private System.Threading.SendOrPostCallback onDeleteCompletedDelegate;
        
        public ImageClient() {
        }
        
        public ImageClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<RetrieveCompletedEventArgs> RetrieveCompleted;
        
        public event System.EventHandler<SaveCompletedEventArgs> SaveCompleted;
        
        public event System.EventHandler<DeleteCompletedEventArgs> DeleteCompleted;
        
        System.IAsyncResult MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.BeginRetrieve(string orgId, bool thumbnails, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRetrieve(orgId, thumbnails, callback, asyncState);
        }
        
        System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.EndRetrieve(out string Errorlog, System.IAsyncResult result) {
            return base.Channel.EndRetrieve(out Errorlog, result);
        }
        
        private System.IAsyncResult OnBeginRetrieve(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orgId = ((string)(inValues[0]));
            bool thumbnails = ((bool)(inValues[1]));
            return ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).BeginRetrieve(orgId, thumbnails, callback, asyncState);
        }
        
        private object[] OnEndRetrieve(System.IAsyncResult result) {
            string Errorlog;
            System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> retVal = ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).EndRetrieve(out Errorlog, result);
            return new object[] {
                    retVal,
                    Errorlog};
        }
        
        private void OnRetrieveCompleted(object state) {
            if ((this.RetrieveCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RetrieveCompleted(this, new RetrieveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RetrieveAsync(string orgId, bool thumbnails, object userState) {
            if ((this.onBeginRetrieveDelegate == null)) {
                this.onBeginRetrieveDelegate = new BeginOperationDelegate(this.OnBeginRetrieve);
            }
            if ((this.onEndRetrieveDelegate == null)) {
                this.onEndRetrieveDelegate = new EndOperationDelegate(this.OnEndRetrieve);
            }
            if ((this.onRetrieveCompletedDelegate == null)) {
                this.onRetrieveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRetrieveCompleted);
            }
            base.InvokeAsync(this.onBeginRetrieveDelegate, new object[] {
                        orgId,
                        thumbnails}, this.onEndRetrieveDelegate, this.onRetrieveCompletedDelegate, userState);
        }
        
        System.IAsyncResult MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.BeginSave(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSave(orgId, images, callback, asyncState);
        }
        
        void MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.EndSave(System.IAsyncResult result) {
            base.Channel.EndSave(result);
        }
        
        private System.IAsyncResult OnBeginSave(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orgId = ((string)(inValues[0]));
            System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images = ((System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem>)(inValues[1]));
            return ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).BeginSave(orgId, images, callback, asyncState);
        }
        
        private object[] OnEndSave(System.IAsyncResult result) {
            ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).EndSave(result);
            return null;
        }
        
        private void OnSaveCompleted(object state) {
            if ((this.SaveCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SaveCompleted(this, new SaveCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SaveAsync(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, object userState) {
            if ((this.onBeginSaveDelegate == null)) {
                this.onBeginSaveDelegate = new BeginOperationDelegate(this.OnBeginSave);
            }
            if ((this.onEndSaveDelegate == null)) {
                this.onEndSaveDelegate = new EndOperationDelegate(this.OnEndSave);
            }
            if ((this.onSaveCompletedDelegate == null)) {
                this.onSaveCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveCompleted);
            }
            base.InvokeAsync(this.onBeginSaveDelegate, new object[] {
                        orgId,
                        images}, this.onEndSaveDelegate, this.onSaveCompletedDelegate, userState);
        }
        
        System.IAsyncResult MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.BeginDelete(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDelete(orgId, images, callback, asyncState);
        }
        
        void MultipleImageUploader.TelriNia.Services.GetSetImages.IImage.EndDelete(System.IAsyncResult result) {
            base.Channel.EndDelete(result);
        }
        
        private System.IAsyncResult OnBeginDelete(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string orgId = ((string)(inValues[0]));
            System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images = ((System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem>)(inValues[1]));
            return ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).BeginDelete(orgId, images, callback, asyncState);
        }
        
        private object[] OnEndDelete(System.IAsyncResult result) {
            ((MultipleImageUploader.TelriNia.Services.GetSetImages.IImage)(this)).EndDelete(result);
            return null;
        }
        
        private void OnDeleteCompleted(object state) {
            if ((this.DeleteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.DeleteCompleted(this, new DeleteCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DeleteAsync(string orgId, System.Collections.ObjectModel.ObservableCollection<MultipleImageUploader.TelriNia.Services.GetSetImages.ImageItem> images) {
            if ((this.onBeginDeleteDelegate == null)) {
                this.onBeginDeleteDelegate = new BeginOperationDelegate(this.OnBeginDelete);
            }
            if ((this.onEndDeleteDelegate == null)) {
                this.onEndDeleteDelegate = new EndOperationDelegate(this.OnEndDelete);
            }
            if ((this.onDeleteCompletedDelegate == null)) {
                this.onDeleteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteCompleted);
            }
            base.InvokeAsync(this.onBeginDeleteDelegate, new object[] {
                        orgId,
                        images}, this.onEndDeleteDelegate, this.onDeleteCompletedDelegate, null);
        }
    }
}
