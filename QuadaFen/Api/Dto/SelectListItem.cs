using System.Collections.Generic;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// Select list group.
    /// </summary>
    public class SelectListGroup
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:QuadaFen.Api.Dto.SelectListGroup"/> is disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }

    /// <summary>
    /// Select list item.
    /// </summary>
    public class SelectListItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:QuadaFen.Api.Dto.SelectListItem"/> is disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public SelectListGroup Group { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:QuadaFen.Api.Dto.SelectListItem"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }
    }

    /// <summary>
    /// SelectListItem and SelectListGroup have no [DataContract], so every public property is bound
    /// by its own name. Renaming a property changes the key it maps to. Disabled and Selected
    /// default to false when the key is missing. Group is a nested object and is null when no group
    /// is sent.
    /// </summary>
    class SelectListItemResponse : AbstractResponse<List<SelectListItem>>
    {
    }
}
