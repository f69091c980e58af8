/*
 * Presents a web search result whose behaviour combines the model's kind and asset type with the
 * capabilities of its provider. Folder results never show a border or an action popup, and they
 * can be dragged only when the provider allows it.
 */
using System;

namespace Providers {
    public class WebItemViewModel : ItemViewModel {
        public WebItemViewModel(IProvider provider, WebItem itemModel)
            : base(provider, itemModel) {
        }

        public Uri Logo { get; set; }

        public override bool IsBorderVisible {
            get {
                if (Model is WebItemFolder) {
                    return false;
                }
                if (Model.AssetType == AssetType.Font) {
                    return false;
                }
                // Apart from folders and fonts, a border appears only when a large image URL is
                // set.
                return Model.LargeImageUrl != null;
            }
        }

        public bool IsContentOnlineIconVisible {
            get {
                var extension = System.IO.Path.GetExtension(Model.URI);
                // An extensionless URI gives an empty extension and so false; the lowercasing
                // makes the match case-insensitive.
                return extension.ToLower() == ".cdt";
            }
        }

        public override bool CanNavigateTo {
            get {
                // prohibit opening view-only items
                var isViewOnlyItem = !(Model is WebItemFolder) && Provider == SearchProviders.Instance.CyrofenContentSearchProvider;
                // Folders from the content provider stay navigable whenever the provider is
                // available.
                return Provider.IsAvailable && !isViewOnlyItem;
            }
        }

        public override bool IsDraggable {
            get {
                if (Model is WebItemFolder) {
                    return Provider.AllowFoldersDrag;
                }

                // Blend through Animate file types are not supported
                if (Model.AssetType >= AssetType.Blend && Model.AssetType <= AssetType.Animate) {
                    return false;
                }
                return true;
            }
        }

        public override bool SupportsActionPopup {
            get {
                return !(Model is WebItemFolder) && Provider.SupportsActionPopup;
            }
        }
    }
}
