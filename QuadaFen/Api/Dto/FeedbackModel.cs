using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QuadaFen.Api.Dto
{
    /// <summary>
    /// The feedback model.
    /// </summary> 
    [DataContract]
    public class FeedbackModel
    {
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        [DataMember(Name = "model", EmitDefaultValue = false)]
        public List<Modules> Model { get; set; }
        /// <summary>
        /// Gets or sets the has modules.
        /// </summary>
        /// <value>The has modules.</value>
        [DataMember(Name = "hasModules", EmitDefaultValue = false)]
        public Boolean HasModules { get; set; }
    }

    
    /// <summary>
    /// The feedback model response.
    /// </summary>
    class FeedbackModelResponse : AbstractResponse<FeedbackModel>
    {
    }
}
