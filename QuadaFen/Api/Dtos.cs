/*
 * Reply envelope for API calls: a generic result, a success flag and a DCPError, whose ToString
 * joins its code and message.
 */
namespace QuadaFen.Api {

	public class DCPError {
		public int code;
		public string message;

		public override string ToString() {
			return string.Format("code: {0}, message: {1}.", code, message);
		}
	}

	abstract class AbstractResponse<T> {
		public T result;
		public bool success;
		public DCPError error;
	}
}
