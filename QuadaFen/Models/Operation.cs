/*
 * Bundles an operation type string with its picture DTOs and one segment DTO.
 */
using System.Collections.Generic;
using QuadaFen.Api.Dto;

namespace QuadaFen.Models
{
    public class Operation
    {
        public string Type { get; set; }
        public List<PictureDto> Pictures { get; set; }
        public SegDto SegDto { get; set; }
    }

}
