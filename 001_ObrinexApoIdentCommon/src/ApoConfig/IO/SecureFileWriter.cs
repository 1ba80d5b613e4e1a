/*
 * Base for data files that are read and written with retries and a backup copy. Constructing with
 * a path clears the data and reads the file at once, falling back to the backup when the main file
 * cannot be read. WriteSafe writes the file, then verifies it by building a new instance of the
 * concrete type, which reads the file back. Only a write that passes this check is copied to the
 * backup. A repeat count of 1 marks a verifying instance, which reads without retry, so a bad file
 * throws straight into the writer's retry loop.
 */
using System;
using System.IO;
using System.Threading;

namespace Obrinex.ApoIdentCommon.ApoConfig.IO;

public abstract class SecureFileWriter
{
	private bool IsTest { get { return RepeatCount == 1; } }
	private int RepeatCount { get; set; }

	public string FilePath { get; private set; } = null!;
	private string BackupFilePath { get; set; } = null!;
	private int TimeoutMs { get; set; }

	protected abstract void Write(string file_name);
	protected abstract void Read(string file_name);
	public abstract void Clear();
	public abstract bool HasPendingData { get; }

	public bool FoundData { get; set; }

	/// <summary>
	/// This constructor leaves TimeoutMs at 0 and reads no file.
	/// </summary>
	protected SecureFileWriter(int repeat_count = 5)
	{
		RepeatCount = repeat_count;
		Init();
	}

	public SecureFileWriter(string file_path, int repeat_count = 5, int timeout_ms = 50)
	{
		RepeatCount = repeat_count;
		TimeoutMs = timeout_ms;
		Init(file_path);
	}

	private void Init()
	{
		FoundData = false;
		Clear();
	}

	private void Init(string file_path)
	{
		FoundData = false;
		Clear();

		SetFilePath(file_path);

		if (IsTest)
		{
			Read(FilePath);
		}
		else
		{
			ReadSafe();
		}
	}

	public void WriteSafe(string file_path)
	{
		SetFilePath(file_path);
		if (!HasPendingData)
		{
			return;
		}

		// Each try writes, waits TimeoutMs, then reads the file back through CreateInstance. Any
		// exception waits and retries, and the last failure is logged and rethrown. With a
		// RepeatCount of 5 there are at most five writes.
		for (int nTry = 0; nTry < RepeatCount; nTry++)
		{
			try
			{
				Write(FilePath);
				Thread.Sleep(TimeoutMs);
				CreateInstance();
			}
			catch (Exception e)
			{
				Thread.Sleep(TimeoutMs);
				if (nTry == RepeatCount - 1)
				{
					Console.WriteLine("Error while saving {0}: {1}", GetType(), e);
					throw;
				}
				else
				{
					continue;
				}
			}
			break;
		}

		try
		{
			// A failed backup copy is only logged, because the main file is already written and
			// verified.
			File.Copy(FilePath, BackupFilePath, true);
		}
		catch (Exception co)
		{
			Console.WriteLine("Cannot create {0} backup: {1}", GetType(), co);
		}
	}

	private void ReadSafe()
	{
		// The main file is read first. The backup is read only if the main file is missing or
		// every try on it failed.
		if (ReadSafe(false))
		{
			return;
		}
		else
		{
			ReadSafe(true);
		}
	}

	private bool ReadSafe(bool use_backup)
	{
		string file_name = use_backup ? BackupFilePath : FilePath;
		if (!File.Exists(file_name))
		{
			return false;
		}

		int nTry;
		for (nTry = 0; nTry < RepeatCount; nTry++)
		{
			try
			{
				Read(file_name);
				FoundData = true;
			}
			catch (Exception e)
			{
				// Partial data from a failed read is cleared before the next try, so entries are
				// not added twice.
				Clear();
				Thread.Sleep(TimeoutMs);
				Console.WriteLine("{0}: loading{1} file failed: {2}", GetType(), use_backup ? " backup" : string.Empty, e);
				continue;
			}
			break;
		}

		// nTry reaches RepeatCount only when no try succeeded.
		if (nTry == RepeatCount)
		{
			return false;
		}

		return true;
	}

	private void SetFilePath(string file_path)
	{
		FilePath = file_path;
		BackupFilePath = GetBackupFilePath(file_path);
	}


	/// <summary>
	/// For "data.xml" the backup is "data_backup.xml". When that file does not exist, a file named
	/// "data_back_up.xml" or "data.xml_backup" is moved to that name, and the latter wins if both
	/// exist. The path is returned even when no file exists there.
	/// </summary>
	private string GetBackupFilePath(string original_file_path)
	{
		// check for old name backup file
		string ext = Path.GetExtension(original_file_path);
		string file = Path.GetFileNameWithoutExtension(original_file_path);
		string backup_path = Path.Combine(Path.GetDirectoryName(original_file_path)!, file + "_backup" + ext);

		if (File.Exists(backup_path))
		{
			return backup_path;
		}


		string old_name_file = file + "_back_up";
		old_name_file = old_name_file + ext;
		old_name_file = Path.Combine(Path.GetDirectoryName(original_file_path)!, old_name_file);

		if (File.Exists(old_name_file))
		{
			MoveFile(old_name_file, backup_path);
		}

		string old_name_file_2 = original_file_path + "_backup";
		if (File.Exists(old_name_file_2))
		{
			MoveFile(old_name_file_2, backup_path);
		}

		return backup_path;
	}

	private void MoveFile(string source_path, string destination_path)
	{
		try
		{
			File.Copy(source_path, destination_path, true);
			File.Delete(source_path);
		}
		catch (Exception e)
		{
			Console.WriteLine($"{GetType()}: Could not move file {source_path} to file {destination_path}: {e}");
		}
	}

	protected SecureFileWriter CreateInstance()
	{
		// The concrete type must have a constructor taking (string, int). Passing 1 as the repeat
		// count makes the new instance read directly, so a read error throws here.
		object? instance = Activator.CreateInstance(GetType(), new object[] { FilePath, 1 });
		return (SecureFileWriter)instance!;
	}

}
