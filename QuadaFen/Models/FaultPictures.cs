/*
 * Holds twelve named PictureInfo slots for one order segment and opens a PictureViewer page when
 * one is tapped. Each slot sits behind a property that raises PropertyChanged through SetProperty.
 * ImageClickCommand passes the tapped PictureInfo to OnImageClickCommand. That method lines up all
 * twelve slots in a fixed order and pushes the viewer at the tapped slot's position. Tapping a
 * slot whose HasPicture is false does nothing.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using QuadaFen.Views;

namespace QuadaFen.Models
{
    public class FaultPictures : ObservableObject
    {
        /// <summary>
        /// Get-only and created once in the constructor; the tapped PictureInfo arrives as the
        /// command parameter.
        /// </summary>
        public Command ImageClickCommand { get; }

        /// <summary>
        /// Plain auto-property, so setting it raises no PropertyChanged and a bound view does not
        /// update on its own.
        /// </summary>
        public bool IsNotDownloadComplete { get; set; }

        /// <summary>
        /// Backing fields for the properties below; assign through the properties so change
        /// notification fires.
        /// </summary>
        private string orderSegNo;
        private PictureInfo wholeMachine;
        private PictureInfo workingHour;
        private PictureInfo repairingSpot;
        private PictureInfo repairingPartsOverview;
        private PictureInfo oldPartsTag;
        private PictureInfo newPartsTag;
        private PictureInfo finalDisassemblyOverview;
        private PictureInfo componentPartsPlate;
        private PictureInfo witnessInformation;
        private PictureInfo enginePlate;
        private PictureInfo customerWithWarrantyCard;
        private PictureInfo scenePhoto;

        public FaultPictures()
        {
            ImageClickCommand = new Command<PictureInfo>(OnImageClickCommand);
        }

        public string OrderSegNo
        {
            get
            {
                return this.orderSegNo;
            }
            set
            {
                SetProperty(ref this.orderSegNo, value);
            }
        }

        public PictureInfo WholeMachine
        {
            get
            {
                return this.wholeMachine;
            }
            set
            {
                SetProperty(ref this.wholeMachine, value);
            }
        }

        public PictureInfo WorkingHour
        {
            get
            {
                return this.workingHour;
            }
            set
            {
                SetProperty(ref this.workingHour, value);
            }
        }

        public PictureInfo RepairingSpot
        {
            get
            {
                return this.repairingSpot;
            }
            set
            {
                SetProperty(ref this.repairingSpot, value);
            }
        }

        public PictureInfo RepairingPartsOverview
        {
            get
            {
                return this.repairingPartsOverview;
            }
            set
            {
                SetProperty(ref this.repairingPartsOverview, value);
            }
        }

        public PictureInfo OldPartsTag
        {
            get
            {
                return this.oldPartsTag;
            }
            set
            {
                SetProperty(ref this.oldPartsTag, value);
            }
        }

        public PictureInfo NewPartsTag
        {
            get
            {
                return this.newPartsTag;
            }
            set
            {
                SetProperty(ref this.newPartsTag, value);
            }
        }

        public PictureInfo FinalDisassemblyOverview
        {
            get
            {
                return this.finalDisassemblyOverview;
            }
            set
            {
                SetProperty(ref this.finalDisassemblyOverview, value);
            }
        }

        public PictureInfo ComponentPartsPlate
        {
            get
            {
                return this.componentPartsPlate;
            }
            set
            {
                SetProperty(ref this.componentPartsPlate, value);
            }
        }

        public PictureInfo WitnessInformation
        {
            get
            {
                return this.witnessInformation;
            }
            set
            {
                SetProperty(ref this.witnessInformation, value);
            }
        }

        public PictureInfo EnginePlate
        {
            get
            {
                return this.enginePlate;
            }
            set
            {
                SetProperty(ref this.enginePlate, value);
            }
        }

        public PictureInfo CustomerWithWarrantyCard
        {
            get
            {
                return this.customerWithWarrantyCard;
            }
            set
            {
                SetProperty(ref this.customerWithWarrantyCard, value);
            }
        }

        public PictureInfo ScenePhoto
        {
            get
            {
                return this.scenePhoto;
            }
            set
            {
                SetProperty(ref this.scenePhoto, value);
            }
        }


        /// <summary>
        /// As an async void method, it lets the command call return before the page push finishes.
        /// </summary>
        private async void OnImageClickCommand(PictureInfo imageInfo)
        {
            // Fixed slot order. The index given to PictureViewer refers to this order, so
            // reordering these lines changes which picture opens.
            List<PictureInfo> list = new List<PictureInfo>();
            list.Add(WholeMachine);
            list.Add(WorkingHour);
            list.Add(RepairingSpot);
            list.Add(RepairingPartsOverview);
            list.Add(OldPartsTag);
            list.Add(NewPartsTag);
            list.Add(FinalDisassemblyOverview);
            list.Add(ComponentPartsPlate);
            list.Add(WitnessInformation);
            list.Add(EnginePlate);
            list.Add(CustomerWithWarrantyCard);
            list.Add(ScenePhoto);

            // PictureInfo and ObservableObject override no Equals, so this is a reference
            // comparison: the match must be the very instance held in a slot, and that slot must
            // have HasPicture true. Example: tapping RepairingSpot when it has a picture gives
            // index 2.
            int index = list.FindIndex(p => { return p.Equals(imageInfo) && p.HasPicture; });
            // No slot matched, or the matched slot has no picture, so the current page stays.
            if (index < 0)
            {
                return;
            }
            // The viewer gets the whole list, including slots without a picture, so the index
            // counts every slot.
            await Shell.Current.Navigation.PushAsync(new PictureViewer(list, index));

        }
    }
}
