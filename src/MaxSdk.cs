using UnityEngine;

/// <summary>
/// This class provides easy access to MAX functionality
/// </summary>
public class MaxSdk : MaxSdkAndroid
{
}
