/*
 * Builds the page's visual tree from its XAML markup, then binds each named element in that tree
 * to a field of the partial CreateBindRequestPage class, so the rest of the class can reach
 * controls through fields instead of by name. Loading must come first, because every lookup
 * searches the name scope that loading creates. The controls form two groups. One is eight Frame
 * and Label pairs plus ButtonNext. The other is a set of bind-info labels, an entry, images, a
 * date picker with its label and underline, and a switch. Nullable annotations are enabled only
 * around the lookups.
 */
using QuadaFen.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    public partial class CreateBindRequestPage : ContentPageNoBack
    {
        /// <summary>
        /// Declared with no initializer, so it is null until some other member of the page assigns
        /// it; this method neither reads nor writes it.
        /// </summary>
        private string SerialNumber;
        /// <summary>
        /// Takes no arguments and returns nothing; its whole effect is on this page instance,
        /// through its content and the control fields assigned below.
        /// </summary>
        private void __InitComponentRuntime(){
#nullable enable
            // Parses the markup tied to the CreateBindRequestPage type and applies it to this
            // instance, setting its content and registering each x:Name in the page's name scope;
            // the FindByName calls below would find nothing if they ran before this.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml((global::Xamarin.Forms.BindableObject)this, typeof(global::QuadaFen.Views.CreateBindRequestPage));
            // Each lookup matches the string against an x:Name in the markup and casts the element
            // it finds to the requested type, so renaming an element or changing its type in the
            // markup needs the same change here.
            SerialNumberGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> ((global::Xamarin.Forms.Element)this, "SerialNumberGrid");
            // Frame0 to Frame7 each pair with the Placeholder label of the same index, giving
            // eight frame-and-label pairs, for example Frame3 with Placeholder3.
            Frame0 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame0");
            Placeholder0 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder0");
            Frame1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame1");
            Placeholder1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder1");
            Frame2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame2");
            Placeholder2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder2");
            Frame3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame3");
            Placeholder3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder3");
            Frame4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame4");
            Placeholder4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder4");
            Frame5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame5");
            Placeholder5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder5");
            Frame6 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame6");
            Placeholder6 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder6");
            Frame7 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> ((global::Xamarin.Forms.Element)this, "Frame7");
            Placeholder7 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "Placeholder7");
            ButtonNext = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button> ((global::Xamarin.Forms.Element)this, "ButtonNext");
            BindInfoGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> ((global::Xamarin.Forms.Element)this, "BindInfoGrid");
            DealerLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "DealerLabel");
            DealerNameImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> ((global::Xamarin.Forms.Element)this, "DealerNameImage");
            EquipmentModelEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "EquipmentModelEntry");
            // EquipmentNameNoteEntry and PurchasingDateSelector use the app's own control types
            // from QuadaFen.Controls, so the markup must declare those same types for the cast to
            // succeed.
            EquipmentNameNoteEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuadaFen.Controls.EntryNoUnderline> ((global::Xamarin.Forms.Element)this, "EquipmentNameNoteEntry");
            NameNoteImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> ((global::Xamarin.Forms.Element)this, "NameNoteImage");
            EquipmentTypeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "EquipmentTypeEntry");
            OrderTypeEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "OrderTypeEntry");
            PurchasingDateGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> ((global::Xamarin.Forms.Element)this, "PurchasingDateGrid");
            PurchasingDateSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::QuadaFen.Controls.DatePickerColor> ((global::Xamarin.Forms.Element)this, "PurchasingDateSelector");
            PurchasingDateLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "PurchasingDateLabel");
            PurchasingDateUnderLine = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Shapes.Line> ((global::Xamarin.Forms.Element)this, "PurchasingDateUnderLine");
            PuschasingDateImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image> ((global::Xamarin.Forms.Element)this, "PuschasingDateImage");
            EquipmentPreviousDealer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> ((global::Xamarin.Forms.Element)this, "EquipmentPreviousDealer");
            // This is the last lookup; after it the nullable context goes back to disabled, which
            // changes only nullable warnings for the rest of the file, not runtime behavior.
            SecondHandStatus = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch> ((global::Xamarin.Forms.Element)this, "SecondHandStatus");
#nullable disable
        }
    }
}
