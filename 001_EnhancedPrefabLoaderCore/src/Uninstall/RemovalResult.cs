/*
 * Carries one removal outcome: a success flag, the number of assets removed, their total value and
 * an error message. Results are made only by the factory methods and can be combined with Merge.
 */
namespace EnhancedPrefabLoader.Core.Uninstall;

internal class RemovalResult
{
	private RemovalResult()
	{
	}

	internal static RemovalResult Success(int assetsRemoved, float totalValue)
	{
		return new RemovalResult
		{
			IsSuccess = true,
			AssetsRemoved = assetsRemoved,
			TotalValue = totalValue
		};
	}

	internal static RemovalResult Failure(string msg)
	{
		return new RemovalResult
		{
			IsSuccess = false,
			ErrorMessage = msg
		};
	}

	/// <summary>
	/// Reports success with no assets and zero value.
	/// </summary>
	internal static RemovalResult Empty()
	{
		return new RemovalResult
		{
			IsSuccess = true
		};
	}

	internal bool IsSuccess { get; private set; }

	internal int AssetsRemoved { get; private set; }

	internal float TotalValue { get; private set; }

	internal string ErrorMessage { get; private set; } = string.Empty;

	internal void Merge(RemovalResult other)
	{
		// A merged result succeeds only if both inputs did. The counts and values are summed.
		this.IsSuccess = this.IsSuccess && other.IsSuccess;
		this.AssetsRemoved += other.AssetsRemoved;
		this.TotalValue += other.TotalValue;
		if (!string.IsNullOrWhiteSpace(other.ErrorMessage))
		{
			// Non-blank messages are joined with newlines, so a blank message never adds an empty
			// line.
			this.ErrorMessage = string.IsNullOrWhiteSpace(this.ErrorMessage) ? other.ErrorMessage : this.ErrorMessage + "\n" + other.ErrorMessage;
		}
	}
}
