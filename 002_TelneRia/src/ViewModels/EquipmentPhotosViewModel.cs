/*
 * Backs a photo screen for one piece of equipment. FetchPhotos loads the photo list from the API
 * using the equipment's guid. SendPicture uploads a picked file and can then attach the device's
 * position as metadata. NextPhoto and PrevPhoto move CurrentPhotoIndex. Both stepping methods do
 * nothing while Photos is null, and Photos stays null until FetchPhotos runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Xamarin.Essentials;

namespace Telneria.ViewModels
{
    public class EquipmentPhotosViewModel: BaseViewModel
    {
        public EquipmentPhotosViewModel(Equipment equipment)
        {
            this.Equipment = equipment;
        }

        public int? CurrentPhotoIndex { get; set; }

        private readonly int TEN_MEGABYTE = 10000000;

        public List<EquipmentPhoto> Photos { get; set; }
        public Equipment Equipment { get; }

        public async Task FetchPhotos()
        {
            // Photos is reset to an empty list first, so it is non-null even when the API returns
            // no response.
            this.Photos = new List<EquipmentPhoto>();
            var photosResponse = await ApiRepository.GetEquipmentPhotos(this.Equipment.core.guid);
            if (photosResponse.Response != null)
            {
                this.Photos = photosResponse.Response.list;
            }
        }

        public async Task<bool> SendPicture(FileResult file, bool sendUserPosition)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                (await file.OpenReadAsync()).CopyTo(memoryStream);

                var attachedBytes = memoryStream.ToArray();
                // The limit is decimal, 10,000,000 bytes. A 10,000,001-byte file returns false
                // before any network call is made.
                if (attachedBytes.Length > TEN_MEGABYTE)
                {
                    return false;
                }

                var postEquipmentPhotoResponse =
                    await ApiRepository.PostEquipmentPhoto(this.Equipment.core.guid, attachedBytes, FileHelper.GetInstance().GetFileNameFromPath(file.FullPath));
                if (postEquipmentPhotoResponse.Response == null)
                {
                    return false;
                }

                // By this point the upload has succeeded. Without a real position the method
                // reports success and skips metadata, even when sendUserPosition is true.
                if (!GeolocationHelper.IsMyPositionReal())
                {
                    return true;
                }

                if (sendUserPosition)
                {
                    var metadata = new MetaData(
                        new MetaData.GeoPosition(
                            GeolocationHelper.MyPosition.Latitude,
                            GeolocationHelper.MyPosition.Longitude,
                            GeolocationHelper.MyPosition.Accuracy));
                    // Metadata is attached to the media guid returned by the upload, not to the
                    // equipment guid. The method's result then depends only on this second call.
                    var response = await ApiRepository.PutMediaMetadata(postEquipmentPhotoResponse.Response.Guid, MetaData.ToHttpContent(metadata));

                    return response.Response != null;
                }

                return true;
            }
        }

        public void NextPhoto()
        {
            if (this.Photos == null)
            {
                return;
            }

            this.CurrentPhotoIndex = this.CurrentPhotoIndex + 1;
            return;
        }

        public void PrevPhoto()
        {
            if (this.Photos == null)
            {
                return;
            }

            // Stopping at zero keeps a non-null index from going below 0.
            if (this.CurrentPhotoIndex == 0)
            {
                return;
            }

            this.CurrentPhotoIndex = this.CurrentPhotoIndex - 1;
            return;
        }
    }
}
