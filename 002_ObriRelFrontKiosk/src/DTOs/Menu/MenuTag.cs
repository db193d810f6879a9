/*
 * Maps an external tag or allergen group to the kiosk's tag JSON. When a picture URL is given it
 * chooses image display and downloads that picture through the media repository to fill ImageId;
 * otherwise the tag shows as text with its colors.
 */
using System;
using System.Collections.Generic;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Interfaces;
using Newtonsoft.Json;
using ObriRel.Front.Kiosk.Converters;
using Get.KioskData.Menu;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class MenuTag
    {

        /// <summary>
        /// Marks this as the constructor Json.NET uses on deserialization, so the mapping
        /// constructors, which download media, are not run there.
        /// </summary>
        [JsonConstructor]
        public MenuTag()
        {
        }

        /// <summary>
        /// Type is fixed to Tag; an empty or null ExternalPictureUrl gives Text display and a null
        /// ImageId.
        /// </summary>
        public MenuTag(TagLanviLorInfo tagLanviLor)
        {
            Id = tagLanviLor.Id;
            
            Type = TagType.Tag;
            
            DisplayType =
                string.IsNullOrEmpty(tagLanviLor.ExternalPictureUrl)
                    ? TagDisplayType.Text
                    : TagDisplayType.Image;
            
            Name = tagLanviLor.Name;
            
            NameTranslations = tagLanviLor.NameTranslations;
            
            Color = tagLanviLor.TextColor;
            BgColor = tagLanviLor.BackgroundColor;
            
            // The download happens only for image tags; whatever the repository returns, including
            // null, becomes ImageId.
            this.ImageId =
                DisplayType == TagDisplayType.Image
                    ? _mediaContentRepositoryService.Value.DownloadExternalMedia(tagLanviLor.ExternalPictureUrl)
                    : null;
        }
        
        /// <summary>
        /// Same mapping for allergen groups, except that Type is Allergen and the picture comes
        /// from PictureUrl.
        /// </summary>
        public MenuTag(AllergenGroupLanviLorInfo allergenGroupLanviLor)
        {
            Id = allergenGroupLanviLor.Id;
            
            Type = TagType.Allergen;
            
            DisplayType =
                string.IsNullOrEmpty(allergenGroupLanviLor.PictureUrl)
                    ? TagDisplayType.Text
                    : TagDisplayType.Image;
            
            Name = allergenGroupLanviLor.Name;
            
            NameTranslations = allergenGroupLanviLor.NameTranslations;
            
            Color = allergenGroupLanviLor.TextColor;
            BgColor = allergenGroupLanviLor.BackgroundColor;
            
            this.ImageId =
                DisplayType == TagDisplayType.Image
                    ? _mediaContentRepositoryService.Value.DownloadExternalMedia(allergenGroupLanviLor.PictureUrl)
                    : null;
        }

        #region [ properties ]

        /// <summary>
        /// Id is a string here, unlike the Guid Id of Tag.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public TagType Type { get; set; }

        [JsonProperty("displayType")]
        public TagDisplayType DisplayType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonConverter(typeof(TranslationsConverter))]
        [JsonProperty("nameTranslations")]
        public Dictionary<string, string> NameTranslations { get; set; }

        [JsonProperty("imageId")]
        public Guid? ImageId { get; set; }
        
        /// <summary>
        /// Resolved lazily on the first image download and shared across all tags.
        /// </summary>
        private static readonly Lazy<IMediaContentRepositoryService> _mediaContentRepositoryService = new Lazy<IMediaContentRepositoryService>(() => DependencyInjectionContainer.ResolveService<IMediaContentRepositoryService>());

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("bgColor")]
        public string BgColor { get; set; }

        #endregion
    }
}
