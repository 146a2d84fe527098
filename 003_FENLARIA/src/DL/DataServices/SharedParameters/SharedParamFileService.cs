using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FENLARIA.DL.DataServices.SharedParameters.Helpers;
using FENLARIA.DL.DataServices.SharedParameters.Models;

namespace FENLARIA.DL.DataServices.SharedParameters
{
    /// <summary>
    /// 共享参数文件服务实现
    /// </summary>
    public sealed class SharedParamFileService : ISharedParamFileService
    {
        // ========== 文件头注释 ==========

        /// <summary>
        /// 文件头中的所有行（包括注释行）
        /// </summary>
        private readonly List<string> _headerLines = new();

        // ========== 当前状态字段 ==========

        /// <summary>
        /// 当前打开的共享参数文件路径
        /// </summary>
        private string? _currentFilePath;

        /// <summary>
        /// 参数组列表
        /// </summary>
        private readonly List<SharedParameterGroup> _groups = new();

        /// <summary>
        /// 参数定义列表
        /// </summary>
        private readonly List<SharedParameterDefinition> _definitions = new();

        // ========== 文件操作 ==========

        /// <summary>
        /// 打开共享参数文件
        /// </summary>
        public OperationResult<bool> OpenSharedParameterFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName);
            }

            if (!File.Exists(filePath))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileNotFound);
            }

            try
            {
                var lines = File.ReadAllLines(filePath);
                var parseResult = ParseFile(lines);

                if (!parseResult.Success)
                {
                    _currentFilePath = null;
                    return parseResult;
                }

                _currentFilePath = filePath;

                return OperationResult<bool>.Ok(true);
            }
            catch (IOException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
        }

        /// <summary>
        /// 创建共享参数文件
        /// </summary>
        public OperationResult<bool> CreateSharedParameterFile(string filePath, bool overwrite = false)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName);
            }

            try
            {
                if (File.Exists(filePath) && !overwrite)
                {
                    return OperationResult<bool>.Fail(
                        SharedParamErrorCode.FileAccessDenied,
                        $"{SharedParamErrorCode.FileAccessDenied}: 文件已存在: {filePath}");
                }

                _groups.Clear();
                _definitions.Clear();
                _headerLines.Clear();

                // 创建最小合法文件头
                _headerLines.Add("# This is a Revit shared parameter file.");
                _headerLines.Add("# Do not edit manually.");

                _currentFilePath = filePath;

                // 写入文件
                return SaveChanges();
            }
            catch (IOException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
        }

        /// <summary>
        /// 获取当前文件路径
        /// </summary>
        public OperationResult<string> GetCurrentFilePath()
        {
            if (_currentFilePath == null)
            {
                return OperationResult<string>.Fail(SharedParamErrorCode.NoFileOpen);
            }

            return OperationResult<string>.Ok(_currentFilePath);
        }

        // ========== 查询操作 ==========

        public OperationResult<List<SharedParameterGroup>> GetAllGroups()
        {
            if (!CheckFileOpen<List<SharedParameterGroup>>(out var error))
            {
                return error!;
            }

            return OperationResult<List<SharedParameterGroup>>.Ok(
                _groups.Select(g => new SharedParameterGroup
                {
                    Id = g.Id,
                    Name = g.Name,
                    Parameters = _definitions
                        .Where(d => d.GroupId == g.Id)
                        .Select(d =>
                        {
                            var clone = CloneParameter(d);
                            clone.GroupName = g.Name;
                            return clone;
                        })
                        .ToList()
                }).ToList());
        }

        public OperationResult<List<SharedParameterDefinition>> GetAllParameters()
        {
            if (!CheckFileOpen<List<SharedParameterDefinition>>(out var error))
            {
                return error!;
            }

            return OperationResult<List<SharedParameterDefinition>>.Ok(
                _definitions.Select(d =>
                {
                    var clone = CloneParameter(d);
                    // 填充 GroupName
                    clone.GroupName = _groups.FirstOrDefault(g => g.Id == d.GroupId)?.Name ?? string.Empty;
                    return clone;
                }).ToList());
        }

        public OperationResult<List<SharedParameterDefinition>> GetParametersByGroup(string groupName)
        {
            if (!CheckFileOpen<List<SharedParameterDefinition>>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(groupName))
            {
                return OperationResult<List<SharedParameterDefinition>>.Fail(SharedParamErrorCode.InvalidName);
            }

            var group = _groups.FirstOrDefault(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase));
            if (group == null)
            {
                return OperationResult<List<SharedParameterDefinition>>.Fail(SharedParamErrorCode.GroupNotFound);
            }

            return OperationResult<List<SharedParameterDefinition>>.Ok(
                _definitions.Where(d => d.GroupId == group.Id)
                    .Select(d =>
                    {
                        var clone = CloneParameter(d);
                        clone.GroupName = group.Name;
                        return clone;
                    })
                    .ToList());
        }

        public OperationResult<SharedParameterDefinition> GetParameterByGuid(Guid guid)
        {
            if (!CheckFileOpen<SharedParameterDefinition>(out var error))
            {
                return error!;
            }

            var param = _definitions.FirstOrDefault(p => p.Guid == guid);
            if (param == null)
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            var clone = CloneParameter(param);
            clone.GroupName = _groups.FirstOrDefault(g => g.Id == param.GroupId)?.Name ?? string.Empty;
            return OperationResult<SharedParameterDefinition>.Ok(clone);
        }

        public OperationResult<SharedParameterDefinition> GetParameterByName(string name)
        {
            if (!CheckFileOpen<SharedParameterDefinition>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.InvalidName);
            }

            var param = _definitions.FirstOrDefault(p =>
                string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

            if (param == null)
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            var clone = CloneParameter(param);
            clone.GroupName = _groups.FirstOrDefault(g => g.Id == param.GroupId)?.Name ?? string.Empty;
            return OperationResult<SharedParameterDefinition>.Ok(clone);
        }

        public OperationResult<bool> ParameterExists(string name)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return OperationResult<bool>.Ok(false);
            }

            return OperationResult<bool>.Ok(_definitions.Any(p =>
                string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public OperationResult<bool> ParameterExists(Guid guid)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            return OperationResult<bool>.Ok(_definitions.Any(p => p.Guid == guid));
        }

        // ========== 组操作 ==========

        public OperationResult<SharedParameterGroup> CreateGroup(string groupName)
        {
            if (!CheckFileOpen<SharedParameterGroup>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(groupName))
            {
                return OperationResult<SharedParameterGroup>.Fail(SharedParamErrorCode.InvalidName);
            }

            if (_groups.Any(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase)))
            {
                return OperationResult<SharedParameterGroup>.Fail(SharedParamErrorCode.DuplicateName);
            }

            var newId = _groups.Count == 0 ? 1 : _groups.Max(g => g.Id) + 1;
            var newGroup = new SharedParameterGroup
            {
                Id = newId,
                Name = groupName,
                Parameters = new List<SharedParameterDefinition>()
            };

            _groups.Add(newGroup);
            return OperationResult<SharedParameterGroup>.Ok(new SharedParameterGroup
            {
                Id = newGroup.Id,
                Name = newGroup.Name,
                Parameters = new List<SharedParameterDefinition>()
            });
        }

        public OperationResult<bool> DeleteGroup(string groupName)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(groupName))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName);
            }

            var group = _groups.FirstOrDefault(g =>
                string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase));

            if (group == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.GroupNotFound);
            }

            // 组下仍有参数定义时不允许删除
            if (_definitions.Any(p => p.GroupId == group.Id))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.GroupNotEmpty);
            }

            _groups.Remove(group);
            return OperationResult<bool>.Ok(true);
        }

        // ========== 参数操作 ==========

        public OperationResult<SharedParameterDefinition> CreateParameter(SharedParameterDefinition definition)
        {
            if (!CheckFileOpen<SharedParameterDefinition>(out var error))
            {
                return error!;
            }

            if (definition == null)
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.InvalidName, "定义为空");
            }

            if (string.IsNullOrWhiteSpace(definition.Name))
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.InvalidName);
            }

            // Shared Parameter 名称清洗：去除空格/连字符等非法字符
            var nameValidation = SharedParamNameValidator.ValidateParameterName(definition.Name);
            if (!nameValidation.Success)
            {
                return OperationResult<SharedParameterDefinition>.Fail(
                    nameValidation.ErrorCode,
                    nameValidation.ErrorMessage,
                    nameValidation.Exception);
            }
            definition.Name = nameValidation.Data!;

            if (string.IsNullOrWhiteSpace(definition.GroupName))
            {
                return OperationResult<SharedParameterDefinition>.Fail(
                    SharedParamErrorCode.InvalidName,
                    $"{SharedParamErrorCodeInfo.GetFullDescription(SharedParamErrorCode.InvalidName)}: 参数定义必须包含组名");
            }

            // GUID 处理
            if (definition.Guid == Guid.Empty)
            {
                definition.Guid = Guid.NewGuid();
            }

            // GUID 唯一性检查
            if (_definitions.Any(p => p.Guid == definition.Guid))
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.DuplicateGuid);
            }

            // 参数名称唯一性检查（全文件级别）
            if (_definitions.Any(p => string.Equals(p.Name, definition.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return OperationResult<SharedParameterDefinition>.Fail(SharedParamErrorCode.DuplicateName);
            }

            // 获取或创建组
            var group = _groups.FirstOrDefault(g =>
                string.Equals(g.Name, definition.GroupName, StringComparison.OrdinalIgnoreCase));

            if (group == null)
            {
                var newGroupId = _groups.Count == 0 ? 1 : _groups.Max(g => g.Id) + 1;
                group = new SharedParameterGroup
                {
                    Id = newGroupId,
                    Name = definition.GroupName,
                    Parameters = new List<SharedParameterDefinition>()
                };
                _groups.Add(group);
            }

            definition.GroupId = group.Id;
            var newDefinition = CloneParameter(definition);
            _definitions.Add(newDefinition);

            var result = CloneParameter(newDefinition);
            result.GroupName = group.Name;
            return OperationResult<SharedParameterDefinition>.Ok(result);
        }

        public OperationResult<bool> DeleteParameter(Guid guid)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            var removed = _definitions.RemoveAll(p => p.Guid == guid);
            if (removed == 0)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            return OperationResult<bool>.Ok(true);
        }

        public OperationResult<bool> UpdateParameterDescription(Guid guid, string newDescription)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            var param = _definitions.FirstOrDefault(p => p.Guid == guid);
            if (param == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            param.Description = newDescription ?? string.Empty;
            return OperationResult<bool>.Ok(true);
        }

        /// <summary>
        /// 重命名参数定义（修改名称，不改变 GUID）
        /// </summary>
        public OperationResult<bool> RenameParameter(Guid guid, string newName)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName);
            }

            // Shared Parameter 名称清洗：去除空格/连字符等非法字符
            var nameValidation = SharedParamNameValidator.ValidateParameterName(newName);
            if (!nameValidation.Success)
            {
                return OperationResult<bool>.Fail(
                    nameValidation.ErrorCode,
                    nameValidation.ErrorMessage,
                    nameValidation.Exception);
            }
            newName = nameValidation.Data!;

            // 查找目标参数
            var param = _definitions.FirstOrDefault(p => p.Guid == guid);
            if (param == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            // 检查新名称是否与其他参数冲突（排除自己）
            if (_definitions.Any(p => p != param && string.Equals(p.Name, newName, StringComparison.OrdinalIgnoreCase)))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.DuplicateName);
            }

            param.Name = newName;
            return OperationResult<bool>.Ok(true);
        }

        public OperationResult<bool> MoveParameterToGroup(Guid guid, string targetGroupName)
        {
            if (!CheckFileOpen<bool>(out var error))
            {
                return error!;
            }

            if (string.IsNullOrWhiteSpace(targetGroupName))
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.InvalidName);
            }

            var param = _definitions.FirstOrDefault(p => p.Guid == guid);
            if (param == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.ParameterNotFound);
            }

            var group = _groups.FirstOrDefault(g =>
                string.Equals(g.Name, targetGroupName, StringComparison.OrdinalIgnoreCase));

            if (group == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.GroupNotFound);
            }

            param.GroupId = group.Id;
            return OperationResult<bool>.Ok(true);
        }

        // ========== 保存操作 ==========

        /// <summary>
        /// 保存文件
        /// </summary>
        public OperationResult<bool> SaveChanges()
        {
            if (_currentFilePath == null)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.NoFileOpen);
            }

            try
            {
                // 确保目标目录存在
                var directory = Path.GetDirectoryName(_currentFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // 临时文件路径
                var tempPath = _currentFilePath + ".tmp";

                // 重建整个文件结构
                var lines = new List<string>();

                // 1. 文件头（空行、注释行及未识别的行原样写回）
                lines.AddRange(_headerLines);

                // 2. *META 区段
                lines.Add("*META\tVERSION\tMINVERSION");
                lines.Add("META\t2\t1");

                // 3. 组定义区段
                lines.Add("*GROUP\tID\tNAME");
                foreach (var group in _groups.OrderBy(g => g.Id))
                {
                    lines.Add($"GROUP\t{group.Id}\t{group.Name?.Replace("\t", "    ")}");
                }

                // 4. 参数定义区段 - 写入完整的10列
                lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
                foreach (var param in _definitions)
                {
                    // 完整的10列参数定义
                    var visible = param.Visible ? "TRUE" : "FALSE";
                    var userModifiable = param.UserModifiable ? "TRUE" : "FALSE";
                    var hideWhenNoValue = param.HideWhenNoValue ? "TRUE" : "FALSE";

                    // 转义描述中的制表符和换行符
                    var description = param.Description?.Replace("\t", "    ").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ") ?? string.Empty;
                    var dataCategory = param.DataCategory?.Replace("\t", "    ") ?? string.Empty;

                    lines.Add(
                        $"PARAM\t{param.Guid}\t{param.Name}\t{param.DataType}\t{dataCategory}\t{param.GroupId.ToString(CultureInfo.InvariantCulture)}\t{visible}\t{description}\t{userModifiable}\t{hideWhenNoValue}");
                }

                // 写入临时文件
                File.WriteAllLines(tempPath, lines);

                // 替换目标文件（尽可能保持原子性）
                if (File.Exists(_currentFilePath))
                {
                    File.Replace(tempPath, _currentFilePath, null);
                }
                else
                {
                    File.Move(tempPath, _currentFilePath);
                }

                return OperationResult<bool>.Ok(true);
            }
            catch (IOException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, exception: ex);
            }
        }

        // ========== 环境检测 ==========

        public OperationResult<bool> IsRevitRunning()
        {
            try
            {
                var revitProcesses = Process.GetProcessesByName("Revit");
                return OperationResult<bool>.Ok(revitProcesses.Length > 0);
            }
            catch (Exception ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileAccessDenied, "检测 Revit 进程失败", ex);
            }
        }

        // ========== 辅助方法 ==========

        /// <summary>
        /// 检查文件是否已打开
        /// </summary>
        private bool CheckFileOpen<T>(out OperationResult<T>? result)
        {
            if (_currentFilePath == null)
            {
                result = OperationResult<T>.Fail(SharedParamErrorCode.NoFileOpen);
                return false;
            }

            result = null;
            return true;
        }
        /// <summary>
        /// 解析文件内容
        /// </summary>
        private OperationResult<bool> ParseFile(IReadOnlyList<string> lines)
        {
            _headerLines.Clear();
            _groups.Clear();
            _definitions.Clear();

            try
            {
                foreach (var rawLine in lines)
                {
                    var line = rawLine ?? string.Empty;

                    // 1. 所有空行原样保留（包括文件结尾的空行）
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        _headerLines.Add(line);
                        continue;
                    }

                    // 2. 所有 # 开头的注释行原样保留
                    if (line.StartsWith("#", StringComparison.Ordinal))
                    {
                        _headerLines.Add(line);
                        continue;
                    }

                    // 3. 区段标题行与 META 行在保存时重新生成，此处跳过
                    if (line.StartsWith("*META", StringComparison.Ordinal) ||
                        line.StartsWith("META", StringComparison.Ordinal) ||
                        line.StartsWith("*GROUP", StringComparison.Ordinal) ||
                        line.StartsWith("*PARAM", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // 4. GROUP 行
                    if (line.StartsWith("GROUP\t", StringComparison.Ordinal))
                    {
                        var group = ParseGroupLine(line);
                        _groups.Add(group);
                        continue;
                    }

                    // 5. PARAM 行
                    if (line.StartsWith("PARAM\t", StringComparison.Ordinal))
                    {
                        var definition = ParseParamLine(line);
                        _definitions.Add(definition);
                        continue;
                    }

                    // 不认识的行原样保留、不报错
                    _headerLines.Add(line);
                }

                return OperationResult<bool>.Ok(true);
            }
            catch (FormatException ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileInvalid, exception: ex);
            }
            catch (Exception ex)
            {
                return OperationResult<bool>.Fail(SharedParamErrorCode.FileInvalid, exception: ex);
            }
        }
        /// <summary>
        /// 解析 GROUP 行
        /// </summary>
        private static SharedParameterGroup ParseGroupLine(string line)
        {
            var parts = line.Split('\t');
            if (parts.Length < 3)
            {
                throw new FormatException("GROUP 行格式错误");
            }

            if (!string.Equals(parts[0], "GROUP", StringComparison.Ordinal))
            {
                throw new FormatException("不是 GROUP 行");
            }

            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
            {
                throw new FormatException("GROUP ID 格式错误");
            }

            var name = parts[2];
            return new SharedParameterGroup
            {
                Id = id,
                Name = name,
                Parameters = new List<SharedParameterDefinition>()
            };
        }

        /// <summary>
        /// 解析 PARAM 行
        /// </summary>
        private static SharedParameterDefinition ParseParamLine(string line)
        {
            var parts = line.Split('\t');
            if (!string.Equals(parts[0], "PARAM", StringComparison.Ordinal))
            {
                throw new FormatException("不是 PARAM 行");
            }

            // 宽松的解析契约：接受 9 列与 10 列两种结构
            if (parts.Length != 9 && parts.Length != 10)
            {
                throw new FormatException("PARAM 行列数错误 (预期: 9 或 10)");
            }

            var guid = Guid.Parse(parts[1]);
            var name = parts[2];
            var dataType = parts[3];
            var dataCategory = parts[4];

            if (!int.TryParse(parts[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out var groupId))
            {
                throw new FormatException("PARAM GID 格式错误");
            }

            // 7. VISIBLE - 显式校验，只允许 TRUE/FALSE
            var visible = ParseBooleanField(parts[6], "VISIBLE");

            // 8. DESCRIPTION
            var description = parts[7];

            // 9. USERMODIFIABLE - 显式校验，只允许 TRUE/FALSE
            var userModifiable = ParseBooleanField(parts[8], "USERMODIFIABLE");

            // 第10列非必需：当且仅当 parts.Length == 10 时解析 HideWhenNoValue。
            var hideWhenNoValue = false; // 默认值

            if (parts.Length == 10)
            {
                hideWhenNoValue = ParseBooleanField(parts[9], "HIDEWHENNOVALUE");
            }

            return new SharedParameterDefinition
            {
                Guid = guid,
                Name = name,
                DataType = dataType,
                DataCategory = dataCategory,
                GroupId = groupId,
                Visible = visible,
                Description = description,
                UserModifiable = userModifiable,
                HideWhenNoValue = hideWhenNoValue
            };
        }
        /// <summary>
        /// 使用显式校验 TRUE/FALSE 字段，其他值一律视为非法。
        /// </summary>
        private static bool ParseBooleanField(string value, string fieldName)
        {
            var normalized = (value ?? string.Empty).Trim();

            return normalized switch
            {
                "FALSE" => false,
                "TRUE" => true,
                _ => throw new FormatException($"PARAM 行字段值非法: '{value}'，字段 {fieldName} (预期 TRUE/FALSE)")
            };
        }

        /// <summary>
        /// 深拷贝参数定义
        /// </summary>
        private static SharedParameterDefinition CloneParameter(SharedParameterDefinition source)
        {
            return new SharedParameterDefinition
            {
                Guid = source.Guid,
                Name = source.Name,
                DataType = source.DataType,
                DataCategory = source.DataCategory,
                GroupId = source.GroupId,
                GroupName = source.GroupName,
                Visible = source.Visible,
                Description = source.Description,
                UserModifiable = source.UserModifiable,
                HideWhenNoValue = source.HideWhenNoValue,
                StringTypeId = source.StringTypeId
            };
        }
    }
}
