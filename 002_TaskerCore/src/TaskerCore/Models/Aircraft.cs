/*
 * Plain aircraft record that holds a numeric index and an engine flag.
 */
namespace TaskerCore.Models {
    public class Aircraft {
        public double Index { get; set; }
        public bool Engine { get; set; }
    }
}
