namespace NorvaLix.Properties {
    /// <summary>
    ///   ทรัพยากรที่แปลภาษาแล้ว (Resource) สำหรับค้นหาสตริงที่แปลภาษาแล้ว เป็นต้น
    /// </summary>
    // คลาสนี้ถูกสร้างขึ้นโดยอัตโนมัติโดยคลาส StronglyTypedResourceBuilder
    // ผ่านเครื่องมือเช่น ResGen หรือ Visual Studio
    // เพื่อเพิ่มหรือลบสมาชิก ให้แก้ไขไฟล์ .ResX ของคุณแล้วเรียกใช้งาน ResGen อีกครั้ง
    // หรือสร้างโปรเจ็คค์ VS ของคุณใหม่
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   ส่งกลับอินสแตนซ์ ResourceManager ที่แคชไว้ซึ่งใช้โดยคลาสนี้
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NorvaLix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   แทนที่คุณสมบัติ CurrentUICulture ของเธรดปัจจุบัน สำหรับทรัพยากรการค้นหาที่แปลภาษาแล้วทั้งหมด
        ///   โดยใช้คลาส ResourceManager
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
