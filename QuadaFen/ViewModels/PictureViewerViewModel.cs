/*
 * Builds the list shown by a picture viewer from only the entries that have a picture, and
 * converts the caller's starting position in the full list into the matching position in the
 * filtered list.
 */
using System.Collections.Generic;
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Services;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class PictureViewerViewModel : BaseViewModel
    {
        public List<PictureInfo> PictureList { get; set; }
        public int SelectedIndex { get; set; }
        public PictureViewerViewModel(List<PictureInfo> pictureListInfo, int InitialIndex)
        {
            PictureList = new List<PictureInfo>();

            int i = 0, j = 0;
            foreach (var item in pictureListInfo)
            {
                if (item.HasPicture)
                {
                    PictureList.Add(item);

                    // i counts every input entry and j counts only kept ones; entries [no picture,
                    // picture, picture] with InitialIndex 2 give SelectedIndex 1, and an
                    // InitialIndex pointing at an entry without a picture leaves SelectedIndex at
                    // 0.
                    if(InitialIndex == i)
                    {
                        SelectedIndex = j;
                    }
                    j += 1;
                }
                i += 1;
            }
        }
    }
}
