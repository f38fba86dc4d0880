/*
 * Holds one SKU row as flat fields: product identity, registration, manufacturer and origin, agent
 * contact, optical figures, label part numbers and specification versions, plus audit and sync
 * columns. Every value except ID, AddOn and Status is a string, so dates and numbers arrive and
 * stay as text. Each property is a plain get/set over its own private field, with no checks or
 * conversion. The field initializers give every new instance AddOn as its construction time and
 * Status 0. Unlike the other entities here, it declares no Create or Modify of its own.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    /// <summary>
    /// The attributes give the entity name "Trc_MidSkuData_FromRENRIZA" and mark ID as primary key;
    /// none of the properties carries DisplayName or DisplayFormat.
    /// </summary>
    [DescriptionAttribute("Trc_MidSkuData_FromRENRIZA"), PrimaryKeyAttribute("ID")]
    public class Trc_MidSkuData_FromRENRIZA : E9TrackEntity
    {
        #region Model
        /// <summary>
        /// _id starts null, so a new instance has no key until one is set.
        /// </summary>
        private int? _id;
        private string _customer_name;
        private string _product_number;
        private string _custom_product_number;
        private string _product_name;
        private string _product_en_name;
        private string _specification;
        private string _registration_number;
        private string _record_certificate_no;
        /// <summary>
        /// _registration_validity, _approval_date and _change_approval_date are strings, so these
        /// dates are neither parsed nor validated and compare only as text.
        /// </summary>
        private string _registration_validity;
        private string _manufacturer_name;
        private string _manufacturer_residence;
        /// <summary>
        /// The three origin-country and three production-address fields are independent slots;
        /// nothing keeps them paired by index or filled in order.
        /// </summary>
        private string _origin_country1;
        private string _origin_country2;
        private string _origin_country3;
        private string _production_address1;
        private string _production_address2;
        private string _production_address3;
        private string _approval_date;
        private string _change_approval_date;
        private string _unit;
        private string _storage_condition;
        /// <summary>
        /// _manufacturer_contact and the agent fields hold contact text as given, with no format
        /// check on the telephone number.
        /// </summary>
        private string _manufacturer_contact;
        private string _classification;
        private string _agent_name;
        private string _agent_residence;
        private string _agent_telephone_number;
        private string _agent_office_address;
        private string _sterilization_way;
        private string _attention;
        /// <summary>
        /// The optical values are held as text, so sorting them as strings puts "10.5" before
        /// "9.0"; convert them before any numeric comparison.
        /// </summary>
        private string _crystal_type;
        private string _main_diameter;
        private string _total_diameter;
        private string _focal_power;
        private string _a_constant;
        private string _structure_outline;
        /// <summary>
        /// Label part numbers and specification versions each come in three numbered slots,
        /// declared apart (slot 1 here, slots 2 and 3 after the audit fields). No rule ties a label
        /// number to the version with the same index.
        /// </summary>
        private string _label_part_number1;
        private string _specification_version1;
        private string _specification_version2;
        private string _addby;
        /// <summary>
        /// The initializer runs once per construction, so unless a caller overwrites it, AddOn
        /// records when the object was built, not when it was saved.
        /// </summary>
        private DateTime? _addon = DateTime.Now;
        private string _bu;
        /// <summary>
        /// Status begins at 0, the "not synced" value from its summary, so a new row counts as
        /// unsynced until it is set to 1.
        /// </summary>
        private int? _status = 0;
        private string _remark;
        private string _label_part_number2;
        private string _label_part_number3;
        private string _specification_version3;
        /// <summary>
        /// The constructor body is empty; the defaults for _addon and _status come from the field
        /// initializers above.
        /// </summary>
        public Trc_MidSkuData_FromRENRIZA()
        { }
        /// <summary>
        /// ID can be set back to null, which removes the key again, because the setter stores the
        /// value as given.
        /// </summary>
        public int? ID
        {
            set { _id = value; }
            get { return _id; }
        }
        /// <summary>
        /// Customer_Name and the other string properties accept null and empty text alike, since
        /// each setter stores whatever is passed.
        /// </summary>
        public string Customer_Name
        {
            set { _customer_name = value; }
            get { return _customer_name; }
        }
        public string Product_Number
        {
            set { _product_number = value; }
            get { return _product_number; }
        }
        public string Custom_Product_Number
        {
            set { _custom_product_number = value; }
            get { return _custom_product_number; }
        }
        public string Product_Name
        {
            set { _product_name = value; }
            get { return _product_name; }
        }
        public string Product_EN_Name
        {
            set { _product_en_name = value; }
            get { return _product_en_name; }
        }
        public string Specification
        {
            set { _specification = value; }
            get { return _specification; }
        }
        /// <summary>
        /// Registration_Number and Record_Certificate_No are separate columns, and either can be
        /// filled without the other.
        /// </summary>
        public string Registration_Number
        {
            set { _registration_number = value; }
            get { return _registration_number; }
        }
        public string Record_Certificate_No
        {
            set { _record_certificate_no = value; }
            get { return _record_certificate_no; }
        }
        public string Registration_Validity
        {
            set { _registration_validity = value; }
            get { return _registration_validity; }
        }
        public string Manufacturer_Name
        {
            set { _manufacturer_name = value; }
            get { return _manufacturer_name; }
        }
        public string Manufacturer_Residence
        {
            set { _manufacturer_residence = value; }
            get { return _manufacturer_residence; }
        }
        public string Origin_Country1
        {
            set { _origin_country1 = value; }
            get { return _origin_country1; }
        }
        public string Origin_Country2
        {
            set { _origin_country2 = value; }
            get { return _origin_country2; }
        }
        public string Origin_Country3
        {
            set { _origin_country3 = value; }
            get { return _origin_country3; }
        }
        public string Production_Address1
        {
            set { _production_address1 = value; }
            get { return _production_address1; }
        }
        public string Production_Address2
        {
            set { _production_address2 = value; }
            get { return _production_address2; }
        }
        public string Production_Address3
        {
            set { _production_address3 = value; }
            get { return _production_address3; }
        }
        /// <summary>
        /// Approval_Date returns the stored text unchanged, in whatever date format the source
        /// used.
        /// </summary>
        public string Approval_Date
        {
            set { _approval_date = value; }
            get { return _approval_date; }
        }
        public string Change_Approval_Date
        {
            set { _change_approval_date = value; }
            get { return _change_approval_date; }
        }
        public string Unit
        {
            set { _unit = value; }
            get { return _unit; }
        }
        public string Storage_Condition
        {
            set { _storage_condition = value; }
            get { return _storage_condition; }
        }
        public string Manufacturer_Contact
        {
            set { _manufacturer_contact = value; }
            get { return _manufacturer_contact; }
        }
        public string Classification
        {
            set { _classification = value; }
            get { return _classification; }
        }
        public string Agent_Name
        {
            set { _agent_name = value; }
            get { return _agent_name; }
        }
        public string Agent_Residence
        {
            set { _agent_residence = value; }
            get { return _agent_residence; }
        }
        public string Agent_Telephone_Number
        {
            set { _agent_telephone_number = value; }
            get { return _agent_telephone_number; }
        }
        public string Agent_Office_Address
        {
            set { _agent_office_address = value; }
            get { return _agent_office_address; }
        }
        public string Sterilization_Way
        {
            set { _sterilization_way = value; }
            get { return _sterilization_way; }
        }
        public string Attention
        {
            set { _attention = value; }
            get { return _attention; }
        }
        public string Crystal_Type
        {
            set { _crystal_type = value; }
            get { return _crystal_type; }
        }
        public string Main_Diameter
        {
            set { _main_diameter = value; }
            get { return _main_diameter; }
        }
        public string Total_Diameter
        {
            set { _total_diameter = value; }
            get { return _total_diameter; }
        }
        public string Focal_Power
        {
            set { _focal_power = value; }
            get { return _focal_power; }
        }
        public string A_Constant
        {
            set { _a_constant = value; }
            get { return _a_constant; }
        }
        public string Structure_Outline
        {
            set { _structure_outline = value; }
            get { return _structure_outline; }
        }
        public string Label_Part_Number1
        {
            set { _label_part_number1 = value; }
            get { return _label_part_number1; }
        }
        public string Specification_Version1
        {
            set { _specification_version1 = value; }
            get { return _specification_version1; }
        }
        public string Specification_Version2
        {
            set { _specification_version2 = value; }
            get { return _specification_version2; }
        }
        public string AddBy
        {
            set { _addby = value; }
            get { return _addby; }
        }
        /// <summary>
        /// Setting AddOn to null clears the construction-time default, and nothing in the class
        /// restores it.
        /// </summary>
        public DateTime? AddOn
        {
            set { _addon = value; }
            get { return _addon; }
        }
        /// <summary>
        /// BU is free text with no fixed set of values in this class.
        /// </summary>
        public string BU
        {
            set { _bu = value; }
            get { return _bu; }
        }
        /// <summary>
        /// 1:已同步；0：未同步
        /// </summary>
        public int? Status
        {
            // The setter accepts any int or null, not only 0 and 1, so values outside the
            // summary's two states can be stored.
            set { _status = value; }
            get { return _status; }
        }
        public string Remark
        {
            set { _remark = value; }
            get { return _remark; }
        }
        public string Label_Part_Number2
        {
            set { _label_part_number2 = value; }
            get { return _label_part_number2; }
        }
        public string Label_Part_Number3
        {
            set { _label_part_number3 = value; }
            get { return _label_part_number3; }
        }
        public string Specification_Version3
        {
            set { _specification_version3 = value; }
            get { return _specification_version3; }
        }
        #endregion Model
    }
}
