/*
 * Empty class in the DentedPixel namespace, declaring no fields or methods.
 */
using UnityEngine;

namespace DentedPixel{
	public class LeanDummy{
	}
}
