/*
 * Feedback state plus a module list; HasModules is stored separately and is not derived from
 * Modules.
 */
using System.Collections.Generic;

namespace QuadaFen.Models
{
    public class Feedback
    {
        public bool IsFeedback { get; set; }
        public List<Module> Modules { get; set; }
        public bool HasModules { get; set; }
        public string CallbackString { get; set; }
    }
}
